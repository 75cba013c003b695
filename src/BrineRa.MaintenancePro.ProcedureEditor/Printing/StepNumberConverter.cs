using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class StepNumberConverter : IValueConverter
    {
        /// <summary>
        /// The step's display number, its number after those of its enclosing groups, such as
        /// "2/3/1". Anything other than a step gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var step = value as IProcedureStep;

            if (step == null)
                return null;

            return CalculateHelper.CalculateStepDisplayNumber(step);
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
