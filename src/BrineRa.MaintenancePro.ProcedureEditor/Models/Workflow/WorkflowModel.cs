using System;
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    /// <summary>
    /// A workflow as the service lists it. The object ids and tags are sent back unchanged in a
    /// metadata update.
    /// </summary>
    public class WorkflowModel
    {
        public Guid WorkflowId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsArchived { get; set; }
        public List<string> ApprovalObjectIds { get; set; }
        public List<string> DraftObjectIds { get; set; }
        public List<string> LiveObjectIds { get; set; }
        public List<string> Tags { get; set; }
    }
}
