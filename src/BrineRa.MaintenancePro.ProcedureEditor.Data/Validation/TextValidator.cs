/*
 * Checks the first value of a text input: it must be non-empty, then the length bounds and the
 * e-mail format are applied when a TextParameter asks for them. Checks run in order and the first
 * failure is returned.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public class TextValidator : IInputValidator
    {
        /// <summary>
        /// Needs exactly one @ between non-empty parts without whitespace, and at least one dot in
        /// the part after it.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            var value = values?.FirstOrDefault();
            // An empty value fails before any parameter is consulted.
            if (string.IsNullOrEmpty(value)) return ValidationResult.ResultFromError(culture, "Text_Range_Empty");

            var parameter = step.Parameter as TextParameter;
            // Without a TextParameter, any non-empty text passes.
            if (parameter == null) return ValidationResult.Empty;

            // The length bounds count only when both are set, as TextParameter.LengthCheck says.
            if (parameter.LengthCheck)
            {
                // Length is counted in UTF-16 code units, so a character outside the Basic
                // Multilingual Plane counts as two.
                if (value.Length < parameter.MinLength)
                    return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Text_Range_BelowMin", culture), parameter.MinLength));
                if (value.Length > parameter.MaxLength)
                    return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Text_Range_AboveMax", culture), parameter.MaxLength));
            }

            // Only the Email constraint is checked here; other constraint types pass.
            if (parameter.ConstraintType == TextConstraintType.Email && !EmailRegex.IsMatch(value))
                return ValidationResult.ResultFromError(culture, "Text_Email_InvalidEmail");

            return ValidationResult.Empty;
        }

        public bool ShouldIgnoreOptional => false;
    }
}
