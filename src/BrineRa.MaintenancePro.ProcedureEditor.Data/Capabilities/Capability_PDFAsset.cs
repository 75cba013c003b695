/*
 * When the procedure lacks the PDF-viewing capability, reports the steps that carry PDF assets.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
    internal class Capability_PDFAsset : ICapabilityHelper {
        public CapabilityType Type {
            get { return CapabilityType.PDFAsset; }
        }

        public IEnumerable<CalculateError> CalculateCapability(Procedure procedure) {
            bool hasCapability = procedure.HasCapability(Type);
            if ( !hasCapability )
                foreach ( var item in procedure.AllSteps.OfType<BaseStep>().Select(item => item).SelectMany(item => item.Assets.Where(i => i.ToLower().EndsWith(".pdf")), (item, asset) => item) ) {
                    yield return new CalculateError(item, CalculateError.CalculateErrorType.Capability, ErrorCode.CapabilityViewPdf);
                }
        }
    }
}
