/*
 * WPF editor for a MouseInCornerTrigger that offers the ScreenCorner values in a combo box and
 * writes the chosen corner into the trigger's SensibleCorner. The list is filled once in the
 * constructor from the inline enumerator. Setting Trigger selects the trigger's current corner,
 * and later selection changes go back to that trigger.
 */
using System.Windows;
using System.Windows.Controls;

namespace GlobalTriggers
{
    /// <summary>
    /// Logique d'interaction pour MouseInCornerTriggerConfigurator.xaml
    /// </summary>
    public partial class MouseInCornerTriggerConfigurator : UserControl
    {
        private MouseInCornerTrigger m_oTrigger;
        /// <summary>
        /// Created with the field so the constructor can read its values right after
        /// InitializeComponent.
        /// </summary>
        private EnumEnumerator<ScreenCorner> m_Corner = new EnumEnumerator<ScreenCorner>();

        public MouseInCornerTriggerConfigurator()
        {
            InitializeComponent();

            ComboBox.ItemsSource = m_Corner.AllPossibleValues;
        }


        private void OnSelectedCornerChanged(object sender, RoutedEventArgs args)
        {
            if (m_oTrigger != null)
            {
                // The cast assumes the selected item is a ScreenCorner value taken from the list.
                m_oTrigger.SensibleCorner = (ScreenCorner)ComboBox.SelectedItem;
            }
        }

        public MouseInCornerTrigger Trigger
        {
            get
            {
                return m_oTrigger;
            }
            set
            {
                // Stored before the selection is set, so a resulting selection-change call writes
                // the same corner back; the value must not be null.
                m_oTrigger = value;
                ComboBox.SelectedItem = m_oTrigger.SensibleCorner;
            }
        }

        public EnumEnumerator<ScreenCorner> TriggerCorner
        {
            get
            {
                return m_Corner;
            }
            set
            {
                // Replacing the enumerator later does not refill the combo box, whose ItemsSource
                // was taken in the constructor.
                m_Corner = value;
            }
        }
    }
}
