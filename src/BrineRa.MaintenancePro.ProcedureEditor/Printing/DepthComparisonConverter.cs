using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class DepthComparisonConverter : IValueConverter
    {
        /// <summary>
        /// True when the next step differs in depth from this confirm step, by CalculateDepth or by
        /// the number of dot-separated parts. For example, "2.3" then "3" is 2 parts against 1,
        /// giving true. Anything other than a ConfirmStep gives null. Any exception, such as having
        /// no next step, gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cs = value as ConfirmStep;

            if (cs == null)
                return null;

            try
            {
                String[] tmpArrayFirst = (cs as BaseStep).StepNumber.Split('.');
                String[] tmpArraySecond = (cs as BaseStep).NextStep.StepNumber.Split('.');

                bool compareDepth = Procedure.CalculateDepth(cs) != Procedure.CalculateDepth((cs as BaseStep).NextStep) || !(tmpArrayFirst.Length == tmpArraySecond.Length);
                return compareDepth;
            }
            catch
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
