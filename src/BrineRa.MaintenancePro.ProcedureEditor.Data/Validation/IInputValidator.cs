using System.Globalization;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation {
	/// <summary>
	/// When implemented, encapsuates validation code for each type
	/// of input step.
	/// </summary>
	public interface IInputValidator {
		/// <summary>
		/// Executes validation code against the provided data for the given step.
		/// </summary>
		/// <param name="culture">The .NET culture information for applicable formats (i.e. dates)</param>
		/// <param name="step">The InputStep which generated the data, indicating the type of data and constraints.</param>
		/// <param name="values">The data values to check</param>
		/// <param name="assets">The IDs of the associated assets (if applicable)</param>
		/// <returns>A populated ValidationResult containing an empty string if the input is valid, or a message indicating the problem if not</returns>
		ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] assets);

		/// <summary>
		/// Gets a value indicating whether additional optional check should be performed for this input type.
		/// </summary>
		bool ShouldIgnoreOptional { get; }
	}
}
