/*
 * Accepts the first value when it parses as a date in the given culture and its day lies within
 * whichever of the parameter's bounds are enabled. Only the first element of values is examined;
 * empty or unparsable input returns an error keyed by name.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public class DateTimeValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            // A null or empty values array counts as empty input.
            var value = values?.FirstOrDefault();
            if (string.IsNullOrEmpty(value)) return ValidationResult.ResultFromError(culture, "DateTime_Empty");

            // Parsed with the caller's culture, so day and month order follows that culture.
            if (!DateTime.TryParse(value, culture, DateTimeStyles.None, out var date))
                return ValidationResult.ResultFromError(culture, "DateTime_Invalid");

            // The bounds are whole days (DateTimeParameter strips their time), so the day of the
            // maximum is still allowed.
            if (step.Parameter is DateTimeParameter parameter)
            {
                // A bound counts only when enabled; a parameter that is not a DateTimeParameter
                // skips the range checks entirely.
                if (parameter.EnableMin && date.Date < parameter.MinimumDate)
                    return ValidationResult.ResultFromError(culture, "DateTime_BelowMin");
                if (parameter.EnableMax && date.Date > parameter.MaximumDate)
                    return ValidationResult.ResultFromError(culture, "DateTime_AboveMax");
            }

            return ValidationResult.Empty;
        }

        public bool ShouldIgnoreOptional => false;
    }
}
