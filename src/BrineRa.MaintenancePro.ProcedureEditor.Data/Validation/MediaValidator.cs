/*
 * Validates media inputs by their attached assets rather than their values. A required step fails
 * unless at least one asset is non-blank after trimming. An optional step always passes.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    class MediaValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            if (!step.IsOptional)
            {
                // Null assets, an empty array, or only null or whitespace entries all count as
                // missing.
                if (assets?.Any(i => !string.IsNullOrEmpty(i?.Trim())) != true)
                {
                    return ValidationResult.ResultFromError(culture, GetErrorString(step));
                }
            }

            return ValidationResult.Empty;
        }

        /// <summary>
        /// Video and Audio have their own keys. Every other type, including Image and Signature,
        /// gets Photo_Empty.
        /// </summary>
        private static string GetErrorString(InputStep step)
        {
            switch (step.InputType)
            {
                case InputType.Video:
                    return "Video_Empty";

                case InputType.Audio:
                    return "Audio_Empty";

                default:
                    return "Photo_Empty";
            }
        }

        /// <summary>
        /// True, so ValidationUtils always calls this validator, and it checks IsOptional itself.
        /// </summary>
        public bool ShouldIgnoreOptional => true;
    }
}
