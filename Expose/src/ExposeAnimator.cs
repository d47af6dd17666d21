#region Using directives

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

#endregion

/// <summary>
/// Screen or client rectangle, in device pixels.
/// </summary>
public struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

/// <summary>
/// Opaque window handle (HWND).
/// </summary>
public struct NativeWindowHandle
{
}

/// <summary>
/// One exposed window.
/// </summary>
public struct WindowRecord
{
	public IntPtr m_hWnd;
	public IntPtr m_hThumbnail;
	// The window's place on the screen, where its thumbnail starts and ends.
	public tagRECT m_rcWindow;
	// Its cell in the grid.
	public tagRECT m_rcTile;
}

/// <summary>
/// Growable list of pointers to window records, on unmanaged memory.
/// </summary>
public unsafe struct WindowBuffer
{
	private void** m_pData;
	private uint m_nSize;
	private uint m_nCapacity;

	public uint size()
	{
		return m_nSize;
	}

	/// <summary>
	/// Pointer to element i, which points to the record.
	/// </summary>
	public void** at(uint i)
	{
		return m_pData + i;
	}

	public void push_back(void* pItem)
	{
		if (m_nSize == m_nCapacity)
		{
			m_nCapacity = m_nCapacity == 0 ? 16u : m_nCapacity * 2;
			IntPtr nBytes = (IntPtr)(m_nCapacity * sizeof(void*));
			m_pData = (void**)(m_pData == null ? Marshal.AllocHGlobal(nBytes) : Marshal.ReAllocHGlobal((IntPtr)m_pData, nBytes)).ToPointer();
		}
		m_pData[m_nSize++] = pItem;
	}

	/// <summary>
	/// Frees the records; the storage stays for the next list.
	/// </summary>
	public void clear()
	{
		for (uint i = 0; i < m_nSize; i++)
		{
			ExposeWindow.delete(m_pData[i]);
		}
		m_nSize = 0;
	}

	public void free()
	{
		clear();
		ExposeWindow.delete(m_pData);
		m_pData = null;
		m_nCapacity = 0;
	}
}

/// <summary>
/// The animation state of the overview window: its thumbnails, and how far they are on their way
/// from the windows (0) to the tiles (1).
/// </summary>
public struct ExposeAnimator
{
	public IntPtr m_hWnd;
	// m_onAnimEnd, called when the way back is done; ExposeWindow keeps the delegate alive.
	public IntPtr m_pfnOnAnimEnd;
	public WindowBuffer m_oWindowsList;
	// 0 idle, 1 on the way in or shown, 2 on the way back.
	public int m_nState;
	public long m_nStartTime;
	public double m_dStartProgress;
	public double m_dProgress;
	public int m_nHover;
	public int m_nFocus;
	public int m_bGrid;
}

public partial class ExposeWindow
{
	#region Native

	private const int SM_CXSCREEN = 0;
	private const int SM_CYSCREEN = 1;
	private const int GWL_EXSTYLE = -20;
	private const int WS_EX_TOOLWINDOW = 0x80;
	private const uint GW_HWNDNEXT = 2;
	private const uint DWM_TNP_RECTDESTINATION = 0x1;
	private const uint DWM_TNP_OPACITY = 0x4;
	private const uint DWM_TNP_VISIBLE = 0x8;

	private struct DWM_THUMBNAIL_PROPERTIES
	{
		public uint dwFlags;
		public tagRECT rcDestination;
		public tagRECT rcSource;
		public byte opacity;
		public int fVisible;
		public int fSourceClientAreaOnly;
	}

	[DllImport("user32.dll")]
	private static extern unsafe int PostMessageW(NativeWindowHandle* hWnd, uint Msg, uint wParam, int lParam);

	[DllImport("user32.dll")]
	private static extern IntPtr GetTopWindow(IntPtr hWnd);

	[DllImport("user32.dll")]
	private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

	[DllImport("user32.dll")]
	private static extern bool IsWindowVisible(IntPtr hWnd);

	[DllImport("user32.dll")]
	private static extern bool IsIconic(IntPtr hWnd);

	[DllImport("user32.dll")]
	private static extern int GetWindowTextLengthW(IntPtr hWnd);

	[DllImport("user32.dll")]
	private static extern int GetWindowLongW(IntPtr hWnd, int nIndex);

	[DllImport("user32.dll")]
	private static extern bool GetWindowRect(IntPtr hWnd, out tagRECT lpRect);

	[DllImport("user32.dll")]
	private static extern int GetSystemMetrics(int nIndex);

	[DllImport("user32.dll")]
	private static extern bool SetForegroundWindow(IntPtr hWnd);

	[DllImport("dwmapi.dll")]
	private static extern int DwmIsCompositionEnabled(out bool pfEnabled);

	[DllImport("dwmapi.dll")]
	private static extern int DwmRegisterThumbnail(IntPtr hwndDestination, IntPtr hwndSource, out IntPtr phThumbnailId);

	[DllImport("dwmapi.dll")]
	private static extern int DwmUnregisterThumbnail(IntPtr hThumbnailId);

	[DllImport("dwmapi.dll")]
	private static extern int DwmUpdateThumbnailProperties(IntPtr hThumbnailId, ref DWM_THUMBNAIL_PROPERTIES ptnProperties);

	#endregion

	private const double ANIMATION_SECONDS = 0.25;
	private const int TILE_MARGIN = 16;
	private const byte OPACITY_HIGHLIGHT = 255;
	private const byte OPACITY_NORMAL = 200;
	// Faint enough for the number tiles under the thumbnails to show through.
	private const byte OPACITY_GRID = 60;

	internal static unsafe void delete(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	/// <summary>
	/// Allocates the animator for the overview window hWnd; onAnimEnd must be kept alive by the
	/// caller.
	/// </summary>
	private static unsafe ExposeAnimator* ExposeAnimator_Create(IntPtr hWnd, voiddelegate onAnimEnd)
	{
		ExposeAnimator* oAnimator = (ExposeAnimator*)Marshal.AllocHGlobal(sizeof(ExposeAnimator)).ToPointer();
		*oAnimator = new ExposeAnimator();
		oAnimator->m_hWnd = hWnd;
		oAnimator->m_pfnOnAnimEnd = Marshal.GetFunctionPointerForDelegate(onAnimEnd);
		oAnimator->m_nHover = -1;
		oAnimator->m_nFocus = -1;
		return oAnimator;
	}

	private static unsafe void ExposeAnimator_UnregisterThumbnails(ExposeAnimator* oAnimator)
	{
		WindowBuffer* oWindowsList = &oAnimator->m_oWindowsList;
		for (uint i = 0; i < oWindowsList->size(); i++)
		{
			WindowRecord* pRecord = *(WindowRecord**)oWindowsList->at(i);
			if (pRecord->m_hThumbnail != IntPtr.Zero)
			{
				DwmUnregisterThumbnail(pRecord->m_hThumbnail);
				pRecord->m_hThumbnail = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Lists the visible, titled, non-tool, non-minimized top-level windows in z-order, registers
	/// a thumbnail of each onto the overview window and lays their tiles out in a grid over the
	/// primary screen. The overview window covers that screen from its origin, so screen
	/// coordinates are its client coordinates.
	/// </summary>
	private static unsafe void ExposeAnimator_loadData(ExposeAnimator* oAnimator)
	{
		WindowBuffer* oWindowsList = &oAnimator->m_oWindowsList;
		ExposeAnimator_UnregisterThumbnails(oAnimator);
		oWindowsList->clear();

		for (IntPtr hWnd = GetTopWindow(IntPtr.Zero); hWnd != IntPtr.Zero; hWnd = GetWindow(hWnd, GW_HWNDNEXT))
		{
			if (hWnd == oAnimator->m_hWnd ||
				!IsWindowVisible(hWnd) ||
				IsIconic(hWnd) ||
				GetWindowTextLengthW(hWnd) == 0 ||
				(GetWindowLongW(hWnd, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) != 0)
			{
				continue;
			}

			IntPtr hThumbnail;
			if (DwmRegisterThumbnail(oAnimator->m_hWnd, hWnd, out hThumbnail) < 0)
			{
				continue;
			}

			WindowRecord* pRecord = (WindowRecord*)Marshal.AllocHGlobal(sizeof(WindowRecord)).ToPointer();
			*pRecord = new WindowRecord();
			pRecord->m_hWnd = hWnd;
			pRecord->m_hThumbnail = hThumbnail;
			GetWindowRect(hWnd, out pRecord->m_rcWindow);
			oWindowsList->push_back(pRecord);
		}

		// About sqrt(n) columns; each thumbnail fits its cell, keeps its proportions and is never
		// enlarged.
		int nCount = (int)oWindowsList->size();
		int nColumns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(nCount)));
		int nRows = Math.Max(1, (nCount + nColumns - 1) / nColumns);
		double dCellWidth = GetSystemMetrics(SM_CXSCREEN) / (double)nColumns;
		double dCellHeight = GetSystemMetrics(SM_CYSCREEN) / (double)nRows;
		for (int i = 0; i < nCount; i++)
		{
			WindowRecord* pRecord = *(WindowRecord**)oWindowsList->at((uint)i);
			int nWidth = Math.Max(1, pRecord->m_rcWindow.right - pRecord->m_rcWindow.left);
			int nHeight = Math.Max(1, pRecord->m_rcWindow.bottom - pRecord->m_rcWindow.top);
			double dScale = Math.Min(1.0, Math.Min((dCellWidth - 2 * TILE_MARGIN) / nWidth, (dCellHeight - 2 * TILE_MARGIN) / nHeight));
			int nTileWidth = (int)(nWidth * dScale);
			int nTileHeight = (int)(nHeight * dScale);

			pRecord->m_rcTile.left = (int)((i % nColumns) * dCellWidth + (dCellWidth - nTileWidth) / 2);
			pRecord->m_rcTile.top = (int)((i / nColumns) * dCellHeight + (dCellHeight - nTileHeight) / 2);
			pRecord->m_rcTile.right = pRecord->m_rcTile.left + nTileWidth;
			pRecord->m_rcTile.bottom = pRecord->m_rcTile.top + nTileHeight;
		}

		oAnimator->m_nState = 1;
		oAnimator->m_nStartTime = Stopwatch.GetTimestamp();
		oAnimator->m_dStartProgress = 0;
		oAnimator->m_dProgress = 0;
		oAnimator->m_nHover = -1;
		oAnimator->m_nFocus = -1;
		oAnimator->m_bGrid = 0;
	}

	private static int Interpolate(int nFrom, int nTo, double dProgress)
	{
		return nFrom + (int)Math.Round((nTo - nFrom) * dProgress);
	}

	/// <summary>
	/// Once a frame: moves every thumbnail between its window and its tile. When the way back is
	/// done, the thumbnails go, the chosen window comes to the foreground and m_onAnimEnd is called.
	/// </summary>
	private static unsafe void ExposeAnimator_OnRendering(ExposeAnimator* oAnimator)
	{
		if (oAnimator->m_nState == 0)
		{
			return;
		}

		double dElapsed = (Stopwatch.GetTimestamp() - oAnimator->m_nStartTime) / (double)Stopwatch.Frequency / ANIMATION_SECONDS;
		oAnimator->m_dProgress = oAnimator->m_nState == 1 ?
			Math.Min(1.0, oAnimator->m_dStartProgress + dElapsed) :
			Math.Max(0.0, oAnimator->m_dStartProgress - dElapsed);
		// Eases in and out.
		double dEased = oAnimator->m_dProgress * oAnimator->m_dProgress * (3 - 2 * oAnimator->m_dProgress);

		WindowBuffer* oWindowsList = &oAnimator->m_oWindowsList;
		for (int i = 0; i < (int)oWindowsList->size(); i++)
		{
			WindowRecord* pRecord = *(WindowRecord**)oWindowsList->at((uint)i);

			DWM_THUMBNAIL_PROPERTIES oProperties = new DWM_THUMBNAIL_PROPERTIES();
			oProperties.dwFlags = DWM_TNP_RECTDESTINATION | DWM_TNP_OPACITY | DWM_TNP_VISIBLE;
			oProperties.fVisible = 1;
			oProperties.rcDestination.left = Interpolate(pRecord->m_rcWindow.left, pRecord->m_rcTile.left, dEased);
			oProperties.rcDestination.top = Interpolate(pRecord->m_rcWindow.top, pRecord->m_rcTile.top, dEased);
			oProperties.rcDestination.right = Interpolate(pRecord->m_rcWindow.right, pRecord->m_rcTile.right, dEased);
			oProperties.rcDestination.bottom = Interpolate(pRecord->m_rcWindow.bottom, pRecord->m_rcTile.bottom, dEased);
			if (oAnimator->m_bGrid != 0)
				oProperties.opacity = OPACITY_GRID;
			else if (i == oAnimator->m_nHover || i == oAnimator->m_nFocus)
				oProperties.opacity = OPACITY_HIGHLIGHT;
			else
				oProperties.opacity = OPACITY_NORMAL;

			DwmUpdateThumbnailProperties(pRecord->m_hThumbnail, ref oProperties);
		}

		if (oAnimator->m_nState == 2 && oAnimator->m_dProgress <= 0.0)
		{
			ExposeAnimator_UnregisterThumbnails(oAnimator);
			oAnimator->m_nState = 0;

			if (oAnimator->m_nFocus >= 0)
			{
				SetForegroundWindow((*(WindowRecord**)oWindowsList->at((uint)oAnimator->m_nFocus))->m_hWnd);
			}

			voiddelegate onAnimEnd = (voiddelegate)Marshal.GetDelegateForFunctionPointer(oAnimator->m_pfnOnAnimEnd, typeof(voiddelegate));
			onAnimEnd();
		}
	}

	/// <summary>
	/// Starts the way back from where the thumbnails are now; it does nothing unless they are on
	/// their way in or shown.
	/// </summary>
	private static unsafe void ExposeAnimator_Abort(ExposeAnimator* oAnimator)
	{
		if (oAnimator->m_nState != 1)
		{
			return;
		}

		oAnimator->m_nState = 2;
		oAnimator->m_nStartTime = Stopwatch.GetTimestamp();
		oAnimator->m_dStartProgress = oAnimator->m_dProgress;
	}

	/// <summary>
	/// Index of the tile under (x, y), in device pixels, or -1.
	/// </summary>
	private static unsafe int ExposeAnimator_HitTest(ExposeAnimator* oAnimator, double x, double y)
	{
		WindowBuffer* oWindowsList = &oAnimator->m_oWindowsList;
		for (int i = 0; i < (int)oWindowsList->size(); i++)
		{
			tagRECT* pTile = &(*(WindowRecord**)oWindowsList->at((uint)i))->m_rcTile;
			if (x >= pTile->left && x < pTile->right && y >= pTile->top && y < pTile->bottom)
			{
				return i;
			}
		}
		return -1;
	}

	private static unsafe void ExposeAnimator_OnMouseMove(ExposeAnimator* oAnimator, double x, double y)
	{
		oAnimator->m_nHover = ExposeAnimator_HitTest(oAnimator, x, y);
	}

	/// <summary>
	/// A click on a tile chooses its window; any click starts the way back.
	/// </summary>
	private static unsafe void ExposeAnimator_OnMouseDown(ExposeAnimator* oAnimator, double x, double y)
	{
		if (oAnimator->m_nState != 1)
		{
			return;
		}

		oAnimator->m_nFocus = ExposeAnimator_HitTest(oAnimator, x, y);
		ExposeAnimator_Abort(oAnimator);
	}

	/// <summary>
	/// DWM draws the thumbnails above the window's own content, so they are made faint while the
	/// number tiles show.
	/// </summary>
	private static unsafe void ExposeAnimator_OnGridShow(ExposeAnimator* oAnimator)
	{
		oAnimator->m_bGrid = 1;
	}

	private static unsafe void ExposeAnimator_OnGridHide(ExposeAnimator* oAnimator)
	{
		oAnimator->m_bGrid = 0;
	}

	/// <summary>
	/// Window i, zero-based as in m_oWindowsList, is highlighted and comes to the foreground when
	/// the expose ends.
	/// </summary>
	private static unsafe void ExposeAnimator_SetFocusWindow(ExposeAnimator* oAnimator, int i)
	{
		if (i >= 0 && i < (int)oAnimator->m_oWindowsList.size())
		{
			oAnimator->m_nFocus = i;
		}
	}

	/// <summary>
	/// Unregisters what is left and frees the records and the list; the caller frees the animator.
	/// </summary>
	private static unsafe void ExposeAnimator_Finalize(ExposeAnimator* oAnimator)
	{
		ExposeAnimator_UnregisterThumbnails(oAnimator);
		oAnimator->m_oWindowsList.free();
	}
}
