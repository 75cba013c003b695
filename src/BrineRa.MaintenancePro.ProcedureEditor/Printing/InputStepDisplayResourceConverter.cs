using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class InputStepDisplayResourceConverter : IValueConverter
    {
        /// <summary>
        /// Visible for Photo, Annotation and Checklist input steps, and Collapsed for any other
        /// input type. A value that is not an InputStep yields false rather than a Visibility.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var step = value as InputStep;

            if (step == null)
                return false;

            return (step.InputType == InputType.Photo ||
                step.InputType == InputType.Annotation ||
                step.InputType == InputType.Checklist ) ? Visibility.Visible : Visibility.Collapsed;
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
