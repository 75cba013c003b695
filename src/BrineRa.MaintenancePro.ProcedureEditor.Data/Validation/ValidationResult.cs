/*
 * Carries a success flag and an array of error strings. A default-constructed result has Success
 * false and null Errors.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Validation.Resources;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public struct ValidationResult
    {
        /// <summary>
        /// Success with Errors left null, so callers should check Success before reading Errors.
        /// </summary>
        public static readonly ValidationResult Empty = new ValidationResult{ Success = true };

        public static ValidationResult ResultFromError(params string[] errors)
        {
            return new ValidationResult(){ Success = false, Errors = errors };
        }

        /// <summary>
        /// Treats each error as a resource key and translates it for the culture. A key missing
        /// from the resources yields a null entry.
        /// </summary>
        public static ValidationResult ResultFromError(CultureInfo culture, params string[] errors)
        {
            return new ValidationResult(){ Success = false, Errors = errors.Select(i=>ValidationMessages.ResourceManager.GetString(i, culture)).ToArray() };
        }

        public bool Success { get; set; }

        public string[] Errors { get; set; }

    }
}
