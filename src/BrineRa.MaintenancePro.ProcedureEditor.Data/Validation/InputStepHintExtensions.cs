/*
 * Declares a static class with no members.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    public static class InputStepHintExtensions
    {
    }
}
