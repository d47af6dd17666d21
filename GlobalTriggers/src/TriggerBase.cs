using GlobalHooking.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace GlobalTriggers
{
    /// <summary>
    /// Defines the base behavior of a global trigger.
    /// </summary>
    public abstract class TriggerBase
        : System.IDisposable
    {
        #region member variables
        /// <summary>
        /// m_hKeyDown, member variable for KeyDown event handler property.
        /// </summary>
        private KeyEventHandler m_hKeyDown;
        /// <summary>
        /// m_hKeyUp, member variable for KeyUp event handler property.
        /// </summary>
        private KeyEventHandler m_hKeyUp;
        /// <summary>
        /// m_hKeyPress, member variable for KeyPress event handler property.
        /// </summary>
        private KeyPressEventHandler m_hKeyPress;
        /// <summary>
        /// m_hMouseAction, member variable for MouseEventHandler event handler property.
        /// </summary>
        private MouseEventHandler m_hMouseAction;
        /// <summary>
        /// Member variable for Manager property.
        /// </summary>
        private TriggerManager m_oManager;
        /// <summary>
        /// Member variable for Hooks property.
        /// </summary>
        private UserActivityHook m_oHook;
        #endregion member variables

        #region abstract methods

        /// <summary>
        /// Translates the keyboard activity to state and propery changes.
        /// </summary>
        /// <param name="args">Key event arguments.</param>
        public abstract void OnKeyDown(KeyEventArgs args);

        /// <summary>
        /// Translates the keyboard activity to state and propery changes.
        /// </summary>
        /// <param name="args">Key event arguments.</param>
        public abstract void OnKeyUp(KeyEventArgs args);

        /// <summary>
        /// Translates the mouse activity to state and propery changes.
        /// </summary>
        /// <param name="args">Mouse event arguments.</param>
        public abstract void OnMouseActivity(MouseEventArgs args);

        /// <summary>
        /// Gets the trigger description.
        /// </summary>
        /// <value>The description.</value>
        public abstract string Description
        {
            get;
        }

        /// <summary>
        /// Gets the trigger's config control.
        /// </summary>
        /// <returns>The user control representing the configuration of this trigger.</returns>
        public abstract System.Windows.Controls.Control GetConfigurationControl();

        #endregion abstract methods

        #region properties

        /// <summary>
        /// Gets or sets the user activity hook that feeds this trigger.
        /// </summary>
        /// <value>The hook.</value>
        [XmlIgnore]
        public UserActivityHook Hook
        {
            get
            {
                return m_oHook;
            }
            set
            {
                if (m_oHook != value)
                {
                    if (m_oHook != null)
                    {
                        m_oHook.KeyDown -= m_hKeyDown;
                        m_oHook.KeyPress -= m_hKeyPress;
                        m_oHook.KeyUp -= m_hKeyUp;
                        m_oHook.OnMouseActivity -= m_hMouseAction;
                    }
                    m_oHook = value;
                    if (m_oHook != null)
                    {
                        m_oHook.KeyDown += m_hKeyDown;
                        m_oHook.KeyPress += m_hKeyPress;
                        m_oHook.KeyUp += m_hKeyUp;
                        m_oHook.OnMouseActivity += m_hMouseAction;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ExposeState"/> for the <see cref="TriggerManager"/>.
        /// </summary>
        /// <value>The state of the expose.</value>
        protected ExposeState ExposeState
        {
            get
            {
                return m_oManager.ExposeState;
            }
        }

        /// <summary>
        /// Gets the current window count.
        /// </summary>
        /// <value>The window count.</value>
        protected int WindowCount
        {
            get
            {
                return m_oManager.WindowCount;
            }
        }

        /// <summary>
        /// Gets the currently focused window.
        /// </summary>
        /// <value>The index of the focused window.</value>
        protected int FocusedWindow
        {
            get
            {
                return m_oManager.FocusedWindow;

            }
        }
        #endregion properties

        #region events
        /// <summary>
        /// Occurs when [show].
        /// </summary>
        public event System.EventHandler Show
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.ShowEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.ShowEvent -= value;
            }
        }
        /// <summary>
        /// ShowEvent event.
        /// </summary>
        private System.EventHandler ShowEvent;
        /// <summary>
        /// Occurs when [hide].
        /// </summary>
        public event System.EventHandler Hide
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.HideEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.HideEvent -= value;
            }
        }
        /// <summary>
        /// HideEvent event.
        /// </summary>
        private System.EventHandler HideEvent;
        /// <summary>
        /// Occurs when [show numbers].
        /// </summary>
        public event System.EventHandler ShowNumbers
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.ShowNumbersEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.ShowNumbersEvent -= value;
            }
        }
        /// <summary>
        /// ShowNumbersEvent event.
        /// </summary>
        private System.EventHandler ShowNumbersEvent;
        /// <summary>
        /// Occurs when [hide numbers].
        /// </summary>
        public event System.EventHandler HideNumbers
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.HideNumbersEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.HideNumbersEvent -= value;
            }
        }
        /// <summary>
        /// HideNumbersEvent event.
        /// </summary>
        private System.EventHandler HideNumbersEvent;
        /// <summary>
        /// Occurs when the <see cref="TriggerBase"/> has been started.
        /// </summary>
        public event System.EventHandler Started
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.StartedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.StartedEvent -= value;
            }
        }
        /// <summary>
        /// StartedEvent event.
        /// </summary>
        private System.EventHandler StartedEvent;
        /// <summary>
        /// Occurs when [focus number].
        /// </summary>
        public event System.EventHandler<NumberEventArgs> FocusNumber
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.FocusNumberEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.FocusNumberEvent -= value;
            }
        }
        /// <summary>
        /// FocusNumberEvent event.
        /// </summary>
        private System.EventHandler<NumberEventArgs> FocusNumberEvent;
        /// <summary>
        /// Occurs when [select number].
        /// </summary>
        public event System.EventHandler<NumberEventArgs> SelectNumber
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.SelectNumberEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.SelectNumberEvent -= value;
            }
        }
        /// <summary>
        /// SelectNumberEvent event.
        /// </summary>
        private System.EventHandler<NumberEventArgs> SelectNumberEvent;
        #endregion events

        #region methods

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Notify the listeners that this trigger was started
            if (this.StartedEvent != null)
            {
                this.StartedEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerBase"/> class.
        /// </summary>
        protected TriggerBase()
        {
            m_hKeyDown = new KeyEventHandler(hook_keyDown);
            m_hKeyUp = new KeyEventHandler(hook_keyUp);
            m_hMouseAction = new MouseEventHandler(hook_mouseAction);
        }

        // Hook handlers

        /// <summary>
        /// Hooks the key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void hook_keyDown(object sender, KeyEventArgs args)
        {
            // Process the key event in the derived class.
            this.OnKeyDown(args);
        }

        /// <summary>
        /// Hooks the key up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void hook_keyUp(object sender, KeyEventArgs args)
        {
            // Process the key event in the derived class.
            this.OnKeyUp(args);
        }

        /// <summary>
        /// Hooks the mouse action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void hook_mouseAction(object sender, MouseEventArgs args)
        {
            // Process the mouse event in the derived class.
            this.OnMouseActivity(args);
        }

        /// <summary>
        /// Gets or sets the trigger manager.
        /// </summary>
        /// <value>The manager.</value>
        internal TriggerManager Manager
        {
            get
            {
                return m_oManager;
            }
            set
            {
                m_oManager = value;
            }
        }

        // Event Helpers

        /// <summary>
        /// Raises the show event to activate behaviors linked to <see cref="ExposeState.Exposing"/>.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DoShowExpose(System.EventArgs args)
        {
            // Notify the listeners that is is time to expose
            if (this.ShowEvent != null)
            {
                this.ShowEvent(this, args);
            }
        }

        /// <summary>
        /// Raises the hide event to activate behaviors linked to <see cref="ExposeState.Idle"/>.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DoHideExpose(System.EventArgs args)
        {
            // Notify the listeners that is is time to stop exposing
            if (this.HideEvent != null)
            {
                this.HideEvent(this, args);
            }
        }

        /// <summary>
        /// Raises the show numbers event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DoShowNumbers(System.EventArgs args)
        {
            // Notify the listeners that is is time to show the numbers
            if (this.ShowNumbersEvent != null)
            {
                this.ShowNumbersEvent(this, args);
            }
        }

        /// <summary>
        /// Raises the hide numbers event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DoHideNumbers(System.EventArgs args)
        {
            // Notify the listeners that is is time to hide the numbers
            if (this.HideNumbersEvent != null)
            {
                this.HideNumbersEvent(this, args);
            }
        }

        /// <summary>
        /// Raises the focus number event.
        /// </summary>
        /// <param name="args">The <see cref="NumberEventArgs"/> instance containing the event data.</param>
        protected void DoFocusNumber(NumberEventArgs args)
        {
            if (FocusNumberEvent != null)
            {
                this.FocusNumberEvent(this, args);
            }
        }

        /// <summary>
        /// Raises the select number event.
        /// </summary>
        /// <param name="args">The <see cref="NumberEventArgs"/> instance containing the event data.</param>
        protected void DoSelectNumber(NumberEventArgs args)
        {
            if (this.SelectNumberEvent != null)
            {
                this.SelectNumberEvent(this, args);
            }
        }
        #endregion methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Use SupressFinalize in case a subclass
            // implements a finalizer.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="TriggerBase"/> instance.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="TriggerBase"/> is reclaimed by garbage collection.
        /// </summary>
        ~TriggerBase()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
    }
}
