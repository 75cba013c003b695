/*
 * Fails a barcode input whose first value is null or empty, with the localized Barcode_Empty
 * message. Any other first value passes, whatever it contains.
 */
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public class BarcodeValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            if (string.IsNullOrEmpty(values?.FirstOrDefault())) return ValidationResult.ResultFromError(culture, "Barcode_Empty");
            return ValidationResult.Empty;
        }

        /// <summary>
        /// False, so ValidationUtils lets an empty optional input pass before this validator runs.
        /// </summary>
        public bool ShouldIgnoreOptional => false;
    }
}
