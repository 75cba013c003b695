/*
 * Kinds of input a step can take; Text is 0 and each later member takes the next integer.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public enum InputType {
		Text = 0,
		Numeric,
		DateTime,
		File,
		Image,
		Photo,
		Audio,
		Video,
		Barcode,
		Signature,
		Annotation,
		Selection,
		Checklist,
		ShoppingList
	}
}
