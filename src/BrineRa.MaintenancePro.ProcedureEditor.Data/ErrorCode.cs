/*
 * Named codes for issues with a procedure's capabilities, workflow structure, steps, connections,
 * forms, annotations, dates, input constraints, reports and dynamic URLs.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public enum ErrorCode {
		/// <summary>
		/// Values are implicit from 0 upward, so inserting or reordering members renumbers every
		/// later code.
		/// </summary>
		CapabilityFormView,
		CapabilityViewPdf,
		CapabilityFileInput,
		CapabilityFreeform,
		MissingWorkflowDescription,
		OrphanStep,
		NoStartStep,
		MultipleStartSteps,
		NoTerminators,
		NotEnoughConnections,
		BlankStepTitle,
		BlankStepDescription,
		FormSubgroup,
		MissingConnection,
		MultipleConnections,
		ConnectionMismatch,
		FormLink,
		FormMultipleOutcome,
		LinkNoWorkflow,
		AnnotationNoResource,
		AnnotationInvalidResource,
		AnnotationNotImage,
		DateRangeInvalid,
		DateNotVisible,
		InputConstraintUnavailable,
		InvalidReportName,
		InvalidReportFieldName,
		InvalidDynamicUrl,
	}
}
