/*
 * Stores a barcode input's optional link to another step by its step ID string, which GroupStep's
 * legacy load fills with a numeric step's StepID.
 */
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
    public class BarcodeParameter : InputParameter {
        private string _linkedStep;
        public string LinkedStep {
            get { return _linkedStep; }
            set {
                if (_linkedStep == value) return;
                _linkedStep = value;
                OnPropertyChanged(nameof(LinkedStep));
            }
        }
        public override void Deserialize(XElement element) {
            // A missing or empty element gives null, and Serialize then omits the element, so null
            // round-trips as absence.
            _linkedStep = Read<string>(element.Element(nameof(LinkedStep)), null);
        }
        public override XElement Serialize() {
            XElement element = base.Serialize();
            if (_linkedStep != null) element.Add(new XElement(nameof(LinkedStep), LinkedStep));
            return element;
        }
    }
}
