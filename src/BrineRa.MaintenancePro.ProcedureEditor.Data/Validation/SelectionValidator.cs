/*
 * Counts the non-empty values and checks that count against the selection limits of a
 * MultiChoiceParameter. Exactly one required gets its own message, both limits get a range
 * message, and a single set limit is checked alone. Without a MultiChoiceParameter both limits are
 * null, so any count passes.
 */
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    /// <summary>
    /// The values are the chosen entries.
    /// </summary>
    public class SelectionValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            // Empty strings are not counted, and null values count as zero.
            var count = values?.Count(v => !string.IsNullOrEmpty(v)) ?? 0;
            var parameter = step.Parameter as MultiChoiceParameter;
            var min = parameter?.MinSelection;
            var max = parameter?.MaxSelection;

            // Example: min 1 and max 1 with two entries chosen gives the single-selection message.
            if (min == 1 && max == 1)
            {
                if (count != 1) return ValidationResult.ResultFromError(culture, "Selection_Single");
            }
            else if (min.HasValue && max.HasValue)
            {
                // Example: min 1 and max 3 with nothing chosen fails with the range message.
                if (count < min || count > max)
                    return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Selection_MinMax", culture), min, max));
            }
            else if (count < min)
                return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Selection_Min", culture), min));
            else if (count > max)
                return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Selection_Max", culture), max));

            return ValidationResult.Empty;
        }

        public bool ShouldIgnoreOptional => false;
    }
}
