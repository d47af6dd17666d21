/*
 * WPF value converter that turns a trigger into the control used to edit it. Convert returns the
 * trigger's own configuration control when it has one. Otherwise it wraps a Windows Forms
 * PropertyGrid showing the trigger's properties in a WindowsFormsHost. ConvertBack throws, so the
 * converter suits one-way bindings only.
 */
using System;

using System.Windows.Data;
using GlobalTriggers;

namespace GlobalTriggers
{
    public class TriggerBaseToControlConverter : IValueConverter
    {
        #region IValueConverter Membres

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any other type give null, so the bound content stays empty.
            if (!(value is TriggerBase))
                return null;
            TriggerBase trigger = value as TriggerBase;
            System.Windows.Controls.Control ctrl = trigger.GetConfigurationControl();
            if (ctrl != null)
            {
                return ctrl;
            }
            else
            {
                // Used for triggers whose GetConfigurationControl returns null; the grid edits the
                // trigger's public properties directly.
                System.Windows.Forms.PropertyGrid p = new System.Windows.Forms.PropertyGrid();
                p.SelectedObject = value;
                System.Windows.Forms.Integration.WindowsFormsHost h = new System.Windows.Forms.Integration.WindowsFormsHost();
                // Stretching lets the hosted grid fill the space the binding target gives it.
                h.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                h.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                h.Child = p;
                return h;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
