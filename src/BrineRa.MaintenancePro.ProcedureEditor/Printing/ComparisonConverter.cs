/*
 * WPF value converter that gives true when the bound value equals the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses the bound value's own Equals, so a null bound value throws instead of giving
            // false.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
