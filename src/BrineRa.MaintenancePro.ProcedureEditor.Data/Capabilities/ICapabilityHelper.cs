using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
	/// <summary>
	/// Implement this interface to compute capabilities by Procedure
	/// </summary>
	public interface ICapabilityHelper {
		/// <summary>
		/// The CapabilityType which identifies which helper is providing the information
		/// </summary>
		CapabilityType Type { get; }

		/// <summary>
		/// Perform the Procedure analysis
		/// </summary>
		/// <param name="procedure">The Procedure to run the analysis on</param>
		/// <returns>A collection of CalculateErrors, if empty, no issues are present.</returns>
		IEnumerable<CalculateError> CalculateCapability(Procedure procedure);
	}
}
