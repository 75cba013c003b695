/*
 * Reports input steps that need freehand drawing when the procedure lacks the freeform capability.
 * Signature and annotation inputs are always reported, and image and photo inputs only when their
 * annotation parameter forces annotation.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities {
    public class Capability_Freeform : ICapabilityHelper {
        public CapabilityType Type => CapabilityType.Freeform;

        public IEnumerable<CalculateError> CalculateCapability(Procedure procedure) {
            bool hasCapability = procedure.HasCapability(Type);
            if ( hasCapability )
                return Enumerable.Empty<CalculateError>();

            return procedure.AllSteps.OfType<InputStep>()
                .Select(step => new {step, annotationParameter = step.Parameter as AnnotationParameter})
                .Where(a =>
                    a.step.InputType == InputType.Signature
                    || a.step.InputType == InputType.Annotation
                    || (new[] {InputType.Image, InputType.Photo}.Contains(a.step.InputType) && a.annotationParameter != null && a.annotationParameter.ForceAnnotation)
                )
                .Select(a => a.step)
                .Select(item => new CalculateError(item, CalculateError.CalculateErrorType.Capability, ErrorCode.CapabilityFreeform));
        }
    }
}
