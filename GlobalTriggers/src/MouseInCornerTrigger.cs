/*
 * Raises a show-expose request when the mouse first enters a five-pixel square at the chosen
 * primary-screen corner. An in-zone flag makes each entry fire once, and it clears only when the
 * pointer leaves. Requests go out only while the expose state is idle, and key events are ignored.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;

namespace GlobalTriggers
{
    public class MouseInCornerTrigger : TriggerBase
    {
        private ScreenCorner m_oCorner;
        private bool m_bInZone;
        /// <summary>
        /// Captured once when the object is created, so later resolution changes or other monitors
        /// are not reflected in the corner tests.
        /// </summary>
        Size m_oDesktopSize = Screen.PrimaryScreen.Bounds.Size;

        public ScreenCorner SensibleCorner
        {
            get
            {
                return m_oCorner;
            }
            set
            {
                m_oCorner = value;
            }
        }

        public override string Description
        {
            get { return String.Format("Sensible corner : {0}", m_oCorner); }
        }

        public override void OnKeyDown(KeyEventArgs args)
        {

        }

        public override void OnKeyUp(KeyEventArgs args)
        {

        }

        public override void OnMouseActivity(MouseEventArgs args)
        {
            bool bInsideCorner = false;

            switch (SensibleCorner)
            {
                case ScreenCorner.BottomLeft:
                    // The comparisons are strict, so the zone is five pixels wide: with a height
                    // of 1080, Y must be 1076 or more.
                    bInsideCorner = args.X < 5 && args.Y > m_oDesktopSize.Height - 5;
                    break;
                case ScreenCorner.BottomRight:
                    bInsideCorner = args.X > m_oDesktopSize.Width - 5 && args.Y > m_oDesktopSize.Height - 5;
                    break;
                case ScreenCorner.TopLeft:
                    bInsideCorner = args.X < 5 && args.Y < 5;
                    break;
                case ScreenCorner.TopRight:
                    bInsideCorner = args.X > m_oDesktopSize.Width - 5 && args.Y < 5;
                    break;
            }

            if (!bInsideCorner)
            {
                m_bInZone = false;
                return;
            }

            if (m_bInZone) return;

            // Set even when the state is not idle, so if an expose is busy on entry, no request is
            // raised until the pointer leaves and returns.
            m_bInZone = true;

            if (ExposeState == ExposeState.Idle)
            {
                DoShowExpose(EventArgs.Empty);
            }
        }

        public override System.Windows.Controls.Control GetConfigurationControl()
        {
            MouseInCornerTriggerConfigurator oControl = new MouseInCornerTriggerConfigurator();
            oControl.Trigger = this;
            return oControl;
        }
    }
}
