namespace BrineRa.MaintenancePro.ProcedureEditor.Publishing
{
    /// <summary>Represents a workflow state for publishing a process to SafetyCulture iAuditor.</summary>
    public enum PublishWorkflowState
    {
        /// <summary>
        /// The publishing window is loading.
        /// </summary>
        Loading,

        /// <summary>
        /// Metadata (groups, category lists) from iAuditor is being updated.
        /// </summary>
        UpdatingMetadata,

        /// <summary>
        /// User is editing metadata for a new iAuditor workflow.
        /// </summary>
        EditingForNewWorkflow,

        /// <summary>
        /// User is editing metadata for an existing iAuditor workflow.
        /// </summary>
        EditingForExistingWorkflow,

        /// <summary>
        /// Process items and metadata are being zipped into a file for upload.
        /// </summary>
        ZippingWorkflow,

        /// <summary>
        /// Prepare S3 to receive file for upload in upcming states.
        /// </summary>
        StartingUpload,

        /// <summary>
        /// Workflow is being uploaded to SafetyCulture iAuditor.
        /// </summary>
        Uploading,

        /// <summary>
        /// Workflow is being processed on SafetyCulture iAuditor.
        /// </summary>
        Processing,

        /// <summary>
        /// Workflow has been processed, and is being added to the User's iAuditor account.
        /// </summary>
        Publishing,

        /// <summary>
        /// Workflow has been added to the users iAuditor account.
        /// </summary>
        Published
    }
}
