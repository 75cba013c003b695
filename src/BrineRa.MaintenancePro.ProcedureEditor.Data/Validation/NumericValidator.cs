/*
 * Accepts the first value when it parses as a number in the given culture and lies within the
 * range of a RangeParameter. Bounds are nullable: when both are set, one combined range message is
 * returned, and otherwise whichever single bound is set applies.
 */
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public class NumericValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            var value = values?.FirstOrDefault();
            if (string.IsNullOrEmpty(value)) return ValidationResult.ResultFromError(culture, "Numeric_Empty");

            // Float and AllowThousands accept signs, decimals, exponents and group separators,
            // e.g. "1,234.5" under en-US reads as 1234.5.
            if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out var number))
                return ValidationResult.ResultFromError(culture, "Numeric_NotNumber");

            // Both bounds are null when the parameter is not a RangeParameter, and then any number
            // passes.
            var parameter = step.Parameter as RangeParameter;
            var min = parameter?.MinValue;
            var max = parameter?.MaxValue;

            // A lifted comparison with null is false, so a missing bound never fails, e.g. min 0
            // with no max rejects -1 with the BelowMin message.
            if (min.HasValue && max.HasValue)
            {
                if (number < min || number > max)
                    return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Numeric_OutOfRange", culture), min, max));
            }
            else if (number < min)
                return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Numeric_BelowMin", culture), min));
            else if (number > max)
                return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Numeric_AboveMax", culture), max));

            return ValidationResult.Empty;
        }

        public bool ShouldIgnoreOptional => false;
    }
}
