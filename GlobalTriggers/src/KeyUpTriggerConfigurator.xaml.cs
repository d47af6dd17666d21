/*
 * WPF editor that lets the user pick the key of a KeyUpTrigger from a combo box filled from
 * TriggerKey.AllPossibleValues. The host sets Trigger, which stores the trigger and selects its
 * current key. After that, each selection change writes the chosen key straight back into the
 * trigger through OnSelectedKeyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;

namespace GlobalTriggers
{
    /// <summary>
    /// Logique d'interaction pour KeyUpTriggerConfigurator.xaml
    /// </summary>
    public partial class KeyUpTriggerConfigurator : UserControl
    {
        private KeyUpTrigger m_oTrigger;
        private EnumEnumerator<Keys> m_Key;

        public KeyUpTriggerConfigurator()
        {
            InitializeComponent();

            // TriggerKey keeps its default value here; AllPossibleValues depends only on the type.
            ComboBox.ItemsSource = TriggerKey.AllPossibleValues;
        }


        private void OnSelectedKeyChanged(object sender, RoutedEventArgs args)
        {
            // Does nothing until Trigger has been set, so selection changes made before then are
            // not written anywhere.
            if (m_oTrigger != null)
            {
                // The cast assumes the selected item is a Keys value taken from the list.
                m_oTrigger.Key = (Keys)ComboBox.SelectedItem;
            }
        }

        public KeyUpTrigger Trigger
        {
            get
            {
                return m_oTrigger;
            }
            set
            {
                // The trigger is stored before the selection changes, so if this selection raises
                // OnSelectedKeyChanged it only writes the same key back. The value must not be
                // null, since its Key is read on the next line.
                m_oTrigger = value;
                ComboBox.SelectedItem = m_oTrigger.Key;
            }
        }

        public EnumEnumerator<Keys> TriggerKey
        {
            get
            {
                return m_Key;
            }
            set
            {
                m_Key = value;
            }
        }
    }
}
