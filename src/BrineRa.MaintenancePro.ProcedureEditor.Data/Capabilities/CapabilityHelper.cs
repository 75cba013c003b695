/*
 * Runs the four capability checkers in array order and joins their errors into one lazily
 * evaluated sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
    internal static class CapabilityHelper {
        static readonly ICapabilityHelper[] Helpers = new ICapabilityHelper[] {
            new Capability_Freeform(),
            new Capability_Form(),
            new Capability_FileInput(),
            new Capability_PDFAsset()
        };

        public static IEnumerable<CalculateError> CalculateCapabilities(Procedure procedure) {
            // A checker that returns null adds nothing, so SelectMany does not throw.
            return Helpers.SelectMany(helper => helper.CalculateCapability(procedure) ?? new CalculateError[] { });
        }
    }
}
