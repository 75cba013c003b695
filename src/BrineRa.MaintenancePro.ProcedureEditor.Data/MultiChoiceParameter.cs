/*
 * Holds the choices and selection limits for a selection input. MultiSelection is derived from the
 * limits: it reads true unless both are 1, and setting it rewrites the limits to 1 and 1 or 1 and
 * 2. The choices, both limits and FixedMode are stored as child elements of the Constraint
 * element.
 */
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
    public class MultiChoiceParameter : InputParameter {
        public enum MultiChoiceMode {
            Fixed,
            Dynamic
        }

        private string[] _choices;
        private int? _minSelection;
        private int? _maxSelection;
        private bool _fixedMode;

        /// <summary>
        /// Starts as single selection, with both limits set to 1 through the setters.
        /// </summary>
        public MultiChoiceParameter() {
            MultiSelection = false;
        }
        public string[] Choices {
            get { return _choices; }
            set {
                if (_choices == value) return;
                _choices = value;
                OnPropertyChanged(nameof(Choices));
            }
        }
        public int? MinSelection {
            get { return _minSelection; }
            set {
                if (_minSelection == value) return;
                _minSelection = value;
                OnPropertyChanged(nameof(MinSelection));
            }
        }
        public int? MaxSelection {
            get { return _maxSelection; }
            set {
                if (_maxSelection == value) return;
                _maxSelection = value;
                OnPropertyChanged(nameof(MaxSelection));
            }
        }
        public bool MultiSelection {
            get {
                // Limits of 1 and 1 give false and 1 and 3 give true; null limits also give true,
                // since null never equals 1.
                return !(MinSelection == 1 && MaxSelection == 1);
            }
            set {
                // Turning it on sets limits 1 and 2, replacing any wider maximum, and every set
                // raises MultiSelection even when nothing changed.
                if (value) {
                    MinSelection = 1;
                    MaxSelection = 2;
                } else {
                    MinSelection = 1;
                    MaxSelection = 1;
                }
                OnPropertyChanged(nameof(MultiSelection));
            }
        }
        public bool FixedMode {
            get { return _fixedMode; }
            set {
                if (_fixedMode == value) return;
                _fixedMode = value;
                OnPropertyChanged(nameof(FixedMode));
            }
        }
        public override void Deserialize(XElement element) {
            try {
                // Backwards compatible load
                XElement children = element.Element("Choices");
                // A missing Choices element or a read failure keeps the current choices.
                if (children != null)
                    _choices = (from c in children.Elements() select c.Value).ToArray();
            }
            catch { }

            // Missing limits default to 1, so an element without them loads as single selection,
            // while empty limit elements load as null. A missing FixedMode defaults to false.
            MaxSelection = Read<int?>(element.Element(nameof(MaxSelection)), 1);
            MinSelection = Read<int?>(element.Element(nameof(MinSelection)), 1);
            FixedMode = Read(element.Element(nameof(FixedMode)), false);
        }
        public override XElement Serialize() {
            XElement element = base.Serialize();
            // Null choices are saved as an empty list and load back as an empty array.
            element.Add(new XElement("Choices", (Choices ?? new string[0]).Select(c => new XElement("Choice", c))));
            element.Add(new XElement(nameof(MaxSelection), MaxSelection));
            element.Add(new XElement(nameof(MinSelection), MinSelection));
            element.Add(new XElement(nameof(FixedMode), FixedMode));
            return element;
        }
    }
}
