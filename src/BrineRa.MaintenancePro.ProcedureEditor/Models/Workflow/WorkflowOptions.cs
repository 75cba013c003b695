namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class WorkflowOptions
    {
        /// <summary>
        /// Whether the signed-in user may publish straight to Live.
        /// </summary>
        public bool PublishToLive { get; set; }
    }
}
