/*
 * Keyboard trigger that shows or hides the expose view when one chosen key is released. Only
 * OnKeyUp acts. If the released key matches the configured key (F9 unless changed), it calls
 * DoHideExpose while the state is Exposing and DoShowExpose while it is Idle. Key presses and
 * mouse activity are ignored, and GetConfigurationControl hands out a WPF editor bound to this
 * trigger.
 */
using System;
using System.Windows.Forms;

namespace GlobalTriggers
{
    public class KeyUpTrigger : TriggerBase
    {
        private Keys m_oKey;
        public Keys Key
        {
            get
            {
                return m_oKey;
            }
            set
            {
                m_oKey = value;
            }
        }
        public KeyUpTrigger()
        {
            // F9 is the key until Key is set, for example by the configurator or when the trigger
            // is deserialized through its public Key property.
            m_oKey = Keys.F9;
        }
        public override string Description
        {
            get
            {
                // Formats the key with its enum name, so the default gives "Keyboard trigger :
                // F9".
                return string.Format("Keyboard trigger : {0}", m_oKey);
            }
        }

        public override void OnKeyDown(KeyEventArgs args)
        {
            
        }

        public override void OnKeyUp(KeyEventArgs args)
        {
            // KeyCode carries no modifier flags, so releasing F9 while Ctrl is held still matches
            // when the key is F9; any other key is ignored.
            if (args.KeyCode == m_oKey)
            {
                // States other than Exposing and Idle fall to default and do nothing, so a release
                // during any other state is dropped.
                switch (ExposeState)
                {
                    case ExposeState.Exposing:
                        DoHideExpose(EventArgs.Empty);
                        break;
                    case ExposeState.Idle:
                        DoShowExpose(EventArgs.Empty);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnMouseActivity(System.Windows.Forms.MouseEventArgs args)
        {
            
        }

        public override System.Windows.Controls.Control GetConfigurationControl()
        {
            // A new editor is built on each call; setting Trigger on it selects this trigger's
            // current key in its list.
            KeyUpTriggerConfigurator c = new KeyUpTriggerConfigurator();
            c.Trigger = this;
            return c;
        }

    }
}
