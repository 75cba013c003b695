/*
 * When the procedure lacks the form capability, reports the procedure itself if it is a report,
 * then each report group step.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
    internal class Capability_Form : ICapabilityHelper {
        public CapabilityType Type {
            get { return CapabilityType.Form; }
        }

        public IEnumerable<CalculateError> CalculateCapability(Procedure procedure) {
            bool hasCapability = procedure.HasCapability(Type);
            if ( !hasCapability ) {
                // Built from the procedure ID and a true flag rather than from a step, and yielded
                // before any step error.
                if ( procedure.IsReport )
                    yield return new CalculateError(procedure.ID, CalculateError.CalculateErrorType.Capability, true, ErrorCode.CapabilityFormView);

                foreach ( var item in procedure.AllSteps.OfType<GroupStep>().Where(i => i.IsReport) ) {
                    yield return new CalculateError(item, CalculateError.CalculateErrorType.Capability, ErrorCode.CapabilityFormView);
                }
            }
        }
    }
}
