/*
 * Marks a step as entry; Procedure.StartStep returns the first child implementing it.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public interface IStartStep : IProcedureStep
    {
    }
}
