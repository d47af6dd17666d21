/*
 * Event data that carries one window number, used by the FocusNumber and SelectNumber events
 * relayed through TriggerManager.
 */
using System;

namespace GlobalTriggers
{
    public class NumberEventArgs : EventArgs
    {
        private int m_WindowNumber;

        public int WindowNumber
        {
            get
            {
                return m_WindowNumber;
            }

            set
            {
                m_WindowNumber = value;
            }
        }

        public NumberEventArgs(int number)
        {
            m_WindowNumber = number;
        }
    }
}
