/*
 * Carries the name, description, version notes, mode and file job id of a new workflow; WorkflowId
 * is nullable, so it may be left unset.
 */
using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models.Workflow
{
    public class UploadNewWorkflowModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string VersionNotes { get; set; }
        public Guid? WorkflowId { get; set; }
        public string Mode { get; set; }
        public string FileJobId { get; set; }
    }
}
