/*
 * Holds the settings for annotation-style inputs (CreateNew also uses it for Image and Photo): a
 * ForceAnnotation flag and an asset name. Each setter ignores an unchanged value and otherwise
 * raises a change that marks the document dirty. Both values are written as child elements of the
 * Constraint element and read back from them.
 */
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
    public class AnnotationParameter : InputParameter {
        private bool _forceAnnotation;
        private string _assetName;

        public bool ForceAnnotation {
            get { return _forceAnnotation; }
            set {
                if (_forceAnnotation == value) return;
                _forceAnnotation = value;
                OnPropertyChanged(nameof(ForceAnnotation));
            }
        }
        public string AssetName {
            get { return _assetName; }
            set {
                if (_assetName == value) return;
                _assetName = value;
                OnPropertyChanged(nameof(AssetName));
            }
        }
        public override void Deserialize(XElement element) {
            // A missing or unparsable ForceAnnotation leaves the field false, and writing the
            // field directly raises no change, unlike AssetName below.
            bool.TryParse(Read(element.Element(nameof(ForceAnnotation))), out _forceAnnotation);
            AssetName = Read(element.Element(nameof(AssetName)));
        }
        public override XElement Serialize() {
            XElement element = base.Serialize();
            element.Add(new XElement(nameof(ForceAnnotation), _forceAnnotation));
            element.Add(new XElement(nameof(AssetName), _assetName));
            return element;
        }
    }
}
