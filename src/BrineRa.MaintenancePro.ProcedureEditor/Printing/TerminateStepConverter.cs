/*
 * Value converter that takes a TerminateGroupStep and finds the step that its enclosing GroupStep
 * connects to through a connection of the same type. With the parameter "NullCheck" it returns a
 * bool telling whether such a step exists; otherwise it returns the step itself, or null. Values
 * that are not terminate steps give null, and ConvertBack always returns null.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using System;
using System.Linq;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing
{
    public class TerminateStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TerminateGroupStep) { }
            else
            {
                return null;
            }

            var step = value as TerminateGroupStep;

            var parent = step.Parent as GroupStep;

            if (parent == null)
            {
                // In NullCheck mode, a terminate step that is not inside a group gives false
                // rather than null.
                if (parameter is string && ((string)parameter) == "NullCheck")
                {
                    return false;
                }
                else
                {
                    return null;
                }
            }

            // Connections of the group's primary type are skipped, so a terminate step of that
            // type finds no match and gives null, or false under NullCheck. The sink is looked up
            // in the group's own parent.
            var nextStep = parent.ConnectionList.Where(c => (c.ConnectionType == step.ConnectionType) && (c.ConnectionType != parent.PrimaryConnectionType))
                .Select(c => parent.Parent.GetStep(c.SinkConnection)).FirstOrDefault();

            if (parameter is string && ((string)parameter) == "NullCheck")
            {
                return nextStep == null ? false : true;
            }
            else
            {
                return nextStep;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
