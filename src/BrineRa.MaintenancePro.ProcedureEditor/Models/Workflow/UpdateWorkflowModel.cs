/*
 * Carries the version notes, a mode string and a file job id for a workflow update.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class UpdateWorkflowModel
    {
        public string VersionNotes { get; set; }
        public string Mode { get; set; }
        public string FileJobId { get; set; }
    }
}
