namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class WorkflowUploadJobStateModel
    {
        /// <summary>
        /// "Completed" or "Failed" once processing has ended; any other value means still running.
        /// </summary>
        public string Status { get; set; }
    }
}
