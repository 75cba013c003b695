/*
 * WPF converter that tests whether the bound value's runtime type is the Type given as the
 * converter parameter, or derives from or implements it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class IsTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A null value, or a parameter that is not a Type, gives null rather than false.
            if (value == null || (parameter as Type) == null)
            {
                return null;
            }

            return (parameter as Type).IsAssignableFrom(value.GetType());
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
