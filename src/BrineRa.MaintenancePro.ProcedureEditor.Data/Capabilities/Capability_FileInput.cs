/*
 * Reports each file or image input step as an error when the procedure lacks the file-input
 * capability.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
    internal class Capability_FileInput : ICapabilityHelper {
        public CapabilityType Type {
            get { return CapabilityType.FileInput; }
        }

        public IEnumerable<CalculateError> CalculateCapability(Procedure procedure) {
            // Checked at once, but the query runs only when enumerated; if the capability is
            // present, the filter below yields nothing.
            bool hasCapability = procedure.HasCapability(Type);
            return procedure.AllSteps.OfType<InputStep>()
                .Where(step => step.InputType == InputType.File || step.InputType == InputType.Image)
                .Where(item => !hasCapability)
                .Select(item => new CalculateError(item, CalculateError.CalculateErrorType.Capability, ErrorCode.CapabilityFileInput));
        }
    }
}
