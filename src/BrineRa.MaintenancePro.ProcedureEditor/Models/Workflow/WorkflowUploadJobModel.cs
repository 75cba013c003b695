namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    /// <summary>
    /// Announces a block upload: the size of each block, the size of the whole zip and its name.
    /// </summary>
    public class WorkflowUploadJobModel
    {
        public int BlockSize { get; set; }
        public long FileSize { get; set; }
        public string FriendlyFileName { get; set; }
    }
}
