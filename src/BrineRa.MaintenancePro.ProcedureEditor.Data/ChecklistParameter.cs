/*
 * Keeps the list of checklist choices and stores each one as a Choice child under a Choices
 * element.
 */
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
    public class ChecklistParameter : InputParameter {
        private string[] _choices;

        public string[] Choices {
            get { return _choices; }
            set {
                if (_choices == value) return;
                _choices = value;
                OnPropertyChanged(nameof(Choices));
            }
        }
        public override void Deserialize(XElement element) {
            try {
                // Backwards compatible load
                XElement children = element.Element("Choices");
                // When no Choices element exists, or reading it throws, the current choices are
                // kept, so a fresh parameter stays null.
                if (children != null)
                    _choices = (from c in children.Elements() select c.Value).ToArray();
            }
            catch { }
        }
        public override XElement Serialize() {
            XElement element = base.Serialize();
            // Null choices are written as an empty Choices element, so they load back as an empty
            // array, not null.
            element.Add(new XElement("Choices", (Choices ?? new string[0]).Select(c => new XElement("Choice", c))));
            return element;
        }
    }
}
