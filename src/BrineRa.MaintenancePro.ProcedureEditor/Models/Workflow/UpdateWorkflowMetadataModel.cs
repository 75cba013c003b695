/*
 * Carries a workflow's name, description, approval, draft and live object id lists and tags, the
 * same fields that WorkflowModel holds apart from its id and archive flag.
 */
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class UpdateWorkflowMetadataModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<string> ApprovalObjectIds { get; set; }
        public List<string> DraftObjectIds { get; set; }
        public List<string> LiveObjectIds { get; set; }
        public List<string> Tags { get; set; }
    }
}
