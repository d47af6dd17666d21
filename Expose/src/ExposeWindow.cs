/*
 * Drives a native ExposeAnimator, created with this window's handle, from WPF. Trigger manager
 * events start or end an expose, show or hide numbered tiles over the window thumbnails, and focus
 * or select one of them. Mouse input is passed to the animator in device pixels. Showing an expose
 * only sets flags; each CompositionTarget.Rendering frame then skips one pass, loads the window
 * data once and after that advances the animator. When the animation finishes, the animator calls
 * OnExposingEnd through the kept delegate, which resets the state and hides the window. Every
 * handler is gated by the shared flags m_bExposing, m_bExposeEnding and m_bShowNumbers, and does
 * nothing while desktop composition is off.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using GlobalTriggers;

#endregion

public partial class ExposeWindow : Window, IDisposable
{
	private TriggerManager m_oTriggerManager;
	/// <summary>
	/// Stored as 0 or 1 behind DwmEnabled; handlers test it against 0 directly.
	/// </summary>
	private int m_bDwmEnabled;
	private voiddelegate m_onAnimEnd;
	private unsafe ExposeAnimator* m_oAnimator;
	private HwndSource m_hwndSource;
	private HwndSourceHook m_hWndProc;
	private bool m_bExposing;
	private bool m_bExposeEnding;
	/// <summary>
	/// Set by OnTriggerShow and cleared by OnRendering once ExposeAnimator_loadData has run; while
	/// it is set, AbortExposing ends the expose without animating.
	/// </summary>
	private bool m_bStartExposePending;
	/// <summary>
	/// Makes OnRendering skip exactly one frame after each show.
	/// </summary>
	private bool m_bFirstPass;
	private bool m_bShowNumbers;
	private Stopwatch m_oStopwatch;
	private IntPtr m_oHandle;
	private Canvas m_oGrid;
	private Brush m_brBorderNumber;
	private Brush m_brBorderOk;
	private Brush m_brBackNumber;
	private Brush m_brBackOk;
	/// <summary>
	/// Holds the same tiles as m_oGrid's children, indexed by zero-based window number, so the
	/// focus handler can find a tile by number.
	/// </summary>
	private List<NumberControl> m_lNumbers;

	public ExposeWindow()
	{
		InitializeComponent();

		m_brBorderNumber = Brushes.White;
		// Alpha 160 of 255 leaves the tiles partly see-through over the thumbnails.
		m_brBackNumber = new SolidColorBrush(Color.FromArgb(160, 30, 60, 120));
		m_brBorderOk = Brushes.LightGreen;
		m_brBackOk = new SolidColorBrush(Color.FromArgb(160, 30, 120, 60));
		m_lNumbers = new List<NumberControl>();
		m_oGrid = new Canvas();
		Content = m_oGrid;

		// The handle must exist before the first Show: OnTriggerShow posts WM_PAINT to it and
		// OnRendering uses the animator and m_hwndSource on the next frames.
		m_oHandle = new WindowInteropHelper(this).EnsureHandle();
		m_hwndSource = HwndSource.FromHwnd(m_oHandle);
		m_hWndProc = new HwndSourceHook(WndProc);
		m_hwndSource.AddHook(m_hWndProc);

		bool bDwmEnabled;
		DwmIsCompositionEnabled(out bDwmEnabled);
		DwmEnabled = bDwmEnabled;

		// Fires once per rendered frame; OnRendering returns at once unless an expose is running
		// or ending.
		CompositionTarget.Rendering += new EventHandler(OnRendering);

		// Kept in its field, so the animator's pointer to it stays valid.
		m_onAnimEnd = OnExposingEnd;
		unsafe
		{
			m_oAnimator = ExposeAnimator_Create(m_oHandle, m_onAnimEnd);
		}
	}

	/// <summary>
	/// Keeps DwmEnabled current when desktop composition is turned on or off.
	/// </summary>
	private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		// WM_DWMCOMPOSITIONCHANGED
		if (msg == 0x031E)
		{
			bool bDwmEnabled;
			DwmIsCompositionEnabled(out bDwmEnabled);
			DwmEnabled = bDwmEnabled;

			// Raised after DwmEnabled is updated, so listeners read the new value.
			if (DwmEnabledChanged != null)
			{
				DwmEnabledChanged(this, EventArgs.Empty);
			}
		}
		// handled stays false, so WPF still processes every message, this one included.
		return IntPtr.Zero;
	}

	/// <summary>
	/// Starts the way back when an expose runs and is not already ending. Before the window data
	/// is loaded there is nothing to move back, so the expose ends at once.
	/// </summary>
	private void AbortExposing()
	{
		// Repeated hide triggers, or a hide while idle, return here, so ExposeAnimator_Abort is
		// called at most once per expose.
		if (m_bExposing == false ||
			m_bExposeEnding)
		{
			return;
		}


		if (m_bStartExposePending)
		{
			OnExposingEnd();
			return;
		}

		// Set before the abort call, so a second abort during the return animation stops at the
		// guard.
		m_bExposeEnding = true;

		unsafe
		{
			ExposeAnimator_Abort(m_oAnimator);
		}
	}

	public TriggerManager TriggerManager
	{
		set
		{
			// The old manager is stopped, unhooked and disposed before the new one is attached, so
			// each manager has this window's handlers at most once; assigning null only detaches.
			if (m_oTriggerManager != null)
			{
				m_oTriggerManager.Stop();
				m_oTriggerManager.Show -= new EventHandler(OnTriggerShow);
				m_oTriggerManager.Hide -= new EventHandler(OnTriggerHide);
				m_oTriggerManager.ShowNumbers -= new EventHandler(OnTriggerShowNumbers);
				m_oTriggerManager.HideNumbers -= new EventHandler(OnTriggerHideNumbers);
				m_oTriggerManager.FocusNumber -= new EventHandler<NumberEventArgs>(OnTriggerFocusNumber);
				m_oTriggerManager.SelectNumber -= new EventHandler<NumberEventArgs>(OnTriggerSelectNumber);

				m_oTriggerManager.Dispose();
			}


			if (value != null)
			{
				value.Show += new EventHandler(OnTriggerShow);
				value.Hide += new EventHandler(OnTriggerHide);
				value.ShowNumbers += new EventHandler(OnTriggerShowNumbers);
				value.HideNumbers += new EventHandler(OnTriggerHideNumbers);
				value.FocusNumber += new EventHandler<NumberEventArgs>(OnTriggerFocusNumber);
				value.SelectNumber += new EventHandler<NumberEventArgs>(OnTriggerSelectNumber);
			}

			m_oTriggerManager = value;
		}
	}

	private void Window_Unloaded(object sender, RoutedEventArgs e)
	{
		unsafe
		{
			// Clearing the pointer afterwards makes a second call, for example Dispose after
			// Unloaded, skip the native teardown.
			if (m_oAnimator != null)
			{
				ExposeAnimator_Finalize(m_oAnimator);
				delete(m_oAnimator);

				m_oAnimator = null;
			}
		}


		if (m_oTriggerManager != null)
		{
			m_oTriggerManager.Stop();
		}
	}





	public bool DwmEnabled
	{
		get { return m_bDwmEnabled != 0; }
		set { m_bDwmEnabled = value ? 1 : 0; }
	}

	public event EventHandler DwmEnabledChanged;

	private void OnWindowClosing(Object sender, System.ComponentModel.CancelEventArgs args)
	{
	}

	private void Window_MouseMove(object sender, MouseEventArgs e)
	{
		Point pt = e.GetPosition(this);
		// Converts WPF units to pixels: at a scale of 1.5, the point (100, 50) becomes (150, 75).
		pt = m_hwndSource.CompositionTarget.TransformToDevice.Transform(pt);

		unsafe
		{
			ExposeAnimator_OnMouseMove(m_oAnimator, pt.X, pt.Y);
		}
	}

	private void Window_MouseDown(object sender, MouseButtonEventArgs e)
	{
		Point pt = e.GetPosition(this);
		// Clicks are converted to device pixels in the same way as mouse moves.
		pt = m_hwndSource.CompositionTarget.TransformToDevice.Transform(pt);

		unsafe
		{
			ExposeAnimator_OnMouseDown(m_oAnimator, pt.X, pt.Y);
		}
	}

	/// <summary>
	/// Clears both expose flags, the number tiles and the published state (no windows, focus -1)
	/// before hiding, so a later show trigger is accepted again.
	/// </summary>
	private void OnExposingEnd()
	{
		m_bExposeEnding = false;
		m_bExposing = false;
		m_bShowNumbers = false;
		m_oGrid.Children.Clear();
		m_lNumbers.Clear();


		m_oTriggerManager.ExposeState = ExposeState.Idle;
		m_oTriggerManager.WindowCount = 0;
		m_oTriggerManager.FocusedWindow = -1;


		// Hide is run through the window's Dispatcher, so it executes on the UI thread whichever
		// thread the animator's callback comes from.
		Dispatcher.Invoke(DispatcherPriority.Normal, new voiddelegate(Hide));
	}

	private void OnRendering(object sender, EventArgs e)
	{
		if (m_bExposing == false &&
			m_bExposeEnding == false)
		{
			return;
		}


		// Avoid to execute the first time, as the window doesn't appear
		// in the first pass

		if (m_bFirstPass)
		{
			m_bFirstPass = false;
			return;
		}


		// Runs once per expose, on the second frame after show, when the window has appeared.
		if (m_bStartExposePending)
		{
			unsafe
			{
				ExposeAnimator_loadData(m_oAnimator);

				// Store windows count before expose is over and it's too late
				m_oTriggerManager.WindowCount = (int)m_oAnimator->m_oWindowsList.size();
			}

			m_bStartExposePending = false;
		}


		unsafe
		{
			// Also runs while the expose is ending, so the return animation keeps advancing until
			// the animator calls OnExposingEnd.
			ExposeAnimator_OnRendering(m_oAnimator);
		}
	}

	private void OnTriggerShow(object sender, EventArgs e)
	{
		// A show during a running expose is ignored rather than restarting it.
		if (m_bDwmEnabled == 0 ||
			m_bExposing)
		{
			return;
		}


		Show();
		Focus();

		unsafe
		{
			// WM_PAINT
			PostMessageW((NativeWindowHandle*)m_oHandle.ToPointer(), 15u, 0u, 0);
		}
		// These flags are set after Show; the next Rendering frame is the skipped one.
		m_bFirstPass = true;
		m_bStartExposePending = true;

		m_bExposing = true;


		m_oTriggerManager.ExposeState = ExposeState.Exposing;
	}

	private void OnTriggerHide(object sender, EventArgs e)
	{
		// Only composition is checked here; AbortExposing performs the expose-state check after
		// the grid is hidden.
		if (m_bDwmEnabled == 0)
		{
			return;
		}


		m_bShowNumbers = false;

		unsafe
		{
			ExposeAnimator_OnGridHide(m_oAnimator);
		}


		AbortExposing();
	}

	private void OnTriggerShowNumbers(object sender, EventArgs e)
	{
		if (m_bDwmEnabled == 0 ||
			m_bExposing == false ||
			m_bShowNumbers)
		{
			return;
		}


		unsafe
		{
			ExposeAnimator_OnGridShow(m_oAnimator);
		}


		m_bShowNumbers = true;

		m_oTriggerManager.ExposeState = ExposeState.Numbers;
		// -1 means no tile is focused, which tells OnTriggerFocusNumber that there is no previous
		// tile to restore.
		m_oTriggerManager.FocusedWindow = -1;


		// Show control's numbers

		unsafe
		{
			WindowBuffer* oWindowsList = &m_oAnimator->m_oWindowsList;

			m_oGrid.Children.Clear();
			m_lNumbers.Clear();


			// One tile per window in the animator's list order, so tile i belongs to window number
			// i and shows i + 1; the third window shows "3".
			for (int i = 0; i < (int)oWindowsList->size(); i++)
			{
				WindowRecord* pWindow = *(WindowRecord**)oWindowsList->at((uint)i);
				tagRECT* ptagRECT = &pWindow->m_rcTile;

				NumberControl oNumber = new NumberControl();
				oNumber.Background = m_brBackNumber;
				oNumber.BorderBrush = m_brBorderNumber;
				oNumber.Text = (i + 1).ToString();

				Point pt1 = new Point(ptagRECT->left, ptagRECT->top);
				// The animator's pixel rectangle is mapped back to WPF units for the Canvas: at a
				// scale of 1.5, left 150 and right 450 become 100 and 300, giving a width of 200.
				pt1 = m_hwndSource.CompositionTarget.TransformFromDevice.Transform(pt1);

				Point pt2 = new Point(ptagRECT->right, ptagRECT->bottom);
				pt2 = m_hwndSource.CompositionTarget.TransformFromDevice.Transform(pt2);

				oNumber.SetValue(Canvas.LeftProperty, pt1.X);
				oNumber.SetValue(Canvas.TopProperty, pt1.Y);
				oNumber.Width = pt2.X - pt1.X;
				oNumber.Height = pt2.Y - pt1.Y;

				m_oGrid.Children.Add(oNumber);
				m_lNumbers.Add(oNumber);
			}
		}
	}

	private void OnTriggerHideNumbers(object sender, EventArgs e)
	{
		if (m_bDwmEnabled == 0 ||
			m_bExposing == false ||
			m_bShowNumbers == false)
		{
			return;
		}


		unsafe
		{
			ExposeAnimator_OnGridHide(m_oAnimator);
		}


		m_bShowNumbers = false;

		m_oTriggerManager.ExposeState = ExposeState.Exposing;


		// Clear numbers

		m_oGrid.Children.Clear();
		m_lNumbers.Clear();
	}

	private void OnTriggerFocusNumber(object sender, NumberEventArgs e)
	{
		// A repeat focus on the already focused number is also ignored. e.WindowNumber indexes
		// m_lNumbers directly, so it must be zero-based and below the tile count.
		if (m_bDwmEnabled == 0 ||
			m_bExposing == false ||
			m_bShowNumbers == false ||
			e.WindowNumber == m_oTriggerManager.FocusedWindow)
		{
			return;
		}


		// The previous tile gets back its normal brushes and its 1-based label; FocusedWindow 2
		// shows "3" again.
		if (m_oTriggerManager.FocusedWindow != -1)
		{
			NumberControl oNumberUnfocused = m_lNumbers[m_oTriggerManager.FocusedWindow];
			oNumberUnfocused.Background = m_brBackNumber;
			oNumberUnfocused.BorderBrush = m_brBorderNumber;
			oNumberUnfocused.Text = (m_oTriggerManager.FocusedWindow + 1).ToString();
		}

		NumberControl oNumber = m_lNumbers[e.WindowNumber];
		oNumber.Background = m_brBackOk;
		oNumber.BorderBrush = m_brBorderOk;
		oNumber.Text = "Ok";

		// Kept on the trigger manager, so the next focus event compares against it.
		m_oTriggerManager.FocusedWindow = e.WindowNumber;
	}

	private void OnTriggerSelectNumber(object sender, NumberEventArgs e)
	{
		// Unlike focus, selection accepts any number, including the one already focused.
		if (m_bDwmEnabled == 0 ||
			m_bExposing == false ||
			m_bShowNumbers == false)
		{
			return;
		}


		unsafe
		{
			ExposeAnimator_OnGridHide(m_oAnimator);
		}


		m_bShowNumbers = false;

		m_oTriggerManager.ExposeState = ExposeState.Exposing;


		// Remove each control in grid

		m_oGrid.Children.Clear();
		m_lNumbers.Clear();


		// Focus selected window

		unsafe
		{
			// The tiles are removed first; the animator then receives the zero-based window index.
			ExposeAnimator_SetFocusWindow(m_oAnimator, e.WindowNumber);
		}
	}

#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
		  if (disposing) 
		  {
			  // Reuses the Unloaded teardown with null arguments, which that handler does not
			  // read; the trigger manager is stopped there but not disposed.
			  Window_Unloaded(null, null);
		  }
		}

		public void Dispose()
		{
			Dispose(true);
		  System.GC.SuppressFinalize(this);
		}
  #endregion
}
