/*
 * Chooses a validator for each input type and applies the rule for optional steps before
 * delegating to it.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public static class ValidationUtils
    {
        /// <summary>
        /// A new validator is created on each call. Types not listed return null, and Validate then
        /// treats the input as valid.
        /// </summary>
        public static IInputValidator ChooseValidator(InputType inputType)
        {
            switch (inputType)
            {
                case InputType.Text:
                    return new TextValidator();

                case InputType.Numeric:
                    return new NumericValidator();

                case InputType.DateTime:
                    return new DateTimeValidator();

                case InputType.Barcode:
                    return new BarcodeValidator();

                case InputType.Selection:
                    return new SelectionValidator();

                case InputType.Checklist:
                    return new ChecklistValidator();

                case InputType.Image:
                case InputType.Photo:
                case InputType.Audio:
                case InputType.Video:
                case InputType.Signature:
                    return new MediaValidator();

                default:
                    return null;
            }
        }

        /// <summary>
        /// The value is wrapped in a one-element array and assets are passed as null. A required
        /// media step validated this way therefore always fails.
        /// </summary>
        public static ValidationResult Validate(CultureInfo culture, InputStep inputStep, string value )
        {
            return Validate(culture, inputStep, new[] {value}, null);
        }

        public static ValidationResult Validate(CultureInfo culture, InputStep inputStep, string[] values, string[] assets )
        {
            var validator = ValidationUtils.ChooseValidator(inputStep.InputType);
            if (validator == null)
            {
                return ValidationResult.Empty;
            }

            // Validators that ignore the optional flag, such as the media one, decide for
            // themselves and are called regardless.
            if (validator.ShouldIgnoreOptional) return validator.Validate(culture, inputStep, values, assets);
            // An optional step whose first value is null or empty passes without validation. For
            // example, an optional Numeric step with "" is valid, while a required Barcode step
            // with "" gets Barcode_Empty.
            if (inputStep.IsOptional && string.IsNullOrEmpty(values?.FirstOrDefault())) return ValidationResult.Empty;
            
            return validator.Validate(culture, inputStep, values, assets);
        }
    }
}
