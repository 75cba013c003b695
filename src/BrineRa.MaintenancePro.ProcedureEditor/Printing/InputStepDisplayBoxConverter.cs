using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class InputStepDisplayBoxConverter : IValueConverter
    {
        /// <summary>
        /// Visible for Selection, Numeric and Text input steps, and Collapsed for any other input
        /// type. A value that is not an InputStep yields false rather than a Visibility.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var step = value as InputStep;

            if (step == null)
                return false;

            return (step.InputType == InputType.Selection ||
               step.InputType == InputType.Numeric ||
               step.InputType == InputType.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One-way binding. Returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
