/*
 * WPF converter that takes a ConfirmStep and reports whether it and its next step sit at different
 * levels of the procedure; any other value gives null.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class DepthComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var confirmStep = value as ConfirmStep;

            if (confirmStep == null)
                return null;

            try
            {
                String[] stepParts = confirmStep.StepNumber.Split('.');
                String[] nextStepParts = confirmStep.NextStep.StepNumber.Split('.');

                // True when Procedure.CalculateDepth differs between the two steps, or when their
                // dotted step numbers have different part counts; e.g. "2.1" has two parts and "3"
                // has one, so the result is true.
                return Procedure.CalculateDepth(confirmStep) != Procedure.CalculateDepth(confirmStep.NextStep) || !(stepParts.Length == nextStepParts.Length);
            }
            catch
            {
                // Any failure, such as a missing next step or step number, gives false.
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
