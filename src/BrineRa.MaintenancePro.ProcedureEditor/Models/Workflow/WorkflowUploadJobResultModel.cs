/*
 * Holds the ID string returned as the result of an upload job.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class WorkflowUploadJobResultModel
    {
        public string ID { get; set; }
    }
}
