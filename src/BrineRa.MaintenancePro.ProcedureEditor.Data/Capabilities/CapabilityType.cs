namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
	/// <summary>
	/// Types of capabilities that can be calculated for a Procedure
	/// </summary>
	public enum CapabilityType {
		/// <summary>
		/// Default is value zero, which default(CapabilityType) also produces.
		/// </summary>
		Default,
		Freeform,
		Form,
		FileInput,
		PDFAsset,
	}
}
