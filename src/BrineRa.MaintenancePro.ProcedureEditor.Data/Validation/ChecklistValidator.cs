using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    /// <summary>
    /// Every entry of the checklist has to be ticked; the values are the ticked entries.
    /// </summary>
    public class ChecklistValidator : IInputValidator
    {
        public ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets)
        {
            var required = (step.Parameter as ChecklistParameter)?.Choices?.Length ?? 0;
            var count = values?.Count(v => !string.IsNullOrEmpty(v)) ?? 0;
            if (count < required)
                return ValidationResult.ResultFromError(string.Format(culture, ValidationErrors.GetString("Checklist_Incomplete", culture), required));
            return ValidationResult.Empty;
        }

        public bool ShouldIgnoreOptional => false;
    }
}
