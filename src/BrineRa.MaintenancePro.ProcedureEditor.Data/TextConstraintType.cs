/*
 * Kinds of format constraint on text; None is 0, the enum's default value.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public enum TextConstraintType {
		None = 0,
		Email,
		URL
	}
}
