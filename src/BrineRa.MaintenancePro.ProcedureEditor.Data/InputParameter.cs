/*
 * Base for the per-input-type settings objects. It raises property changes that also mark the
 * document dirty, starts the Constraint XML element that subclasses extend, maps an InputType to
 * its settings class, and offers helpers for reading child elements.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {

    public abstract class InputParameter : INotifyPropertyChanged {
        public abstract void Deserialize(XElement element);
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sets DirtyManager.IsDirty on every call whether or not anyone listens, so a constructor
        /// that goes through setters also marks the document dirty.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            DirtyManager.IsDirty = true;
        }
        public virtual XElement Serialize() {
            return new XElement("Constraint");
        }
        /// <summary>
        /// Image, Photo and Annotation share AnnotationParameter, and any type not listed returns
        /// null.
        /// </summary>
        public static InputParameter CreateNew(InputType type) {
            switch (type) {
                case InputType.Numeric: return new RangeParameter();
                case InputType.Image:
                case InputType.Photo:
                case InputType.Annotation: return new AnnotationParameter();
                case InputType.Text: return new TextParameter();
                case InputType.DateTime: return new DateTimeParameter();
                case InputType.Selection: return new MultiChoiceParameter();
                case InputType.Checklist: return new ChecklistParameter();
                case InputType.Barcode: return new BarcodeParameter();
            }
            return null;
        }

        /// <summary>
        /// A missing element returns defaultValue, but an empty one returns default(T):
        /// Read(&lt;DisplayDate/&gt;, true) gives false. Otherwise the text is converted to T, or
        /// to T's underlying type when T is nullable. Text that does not convert throws.
        /// </summary>
        protected static T Read<T>(XElement element, T defaultValue) {
            if (element == null) return defaultValue;
            if (string.IsNullOrEmpty(element.Value)) return default;
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(element.Value, t);
        }
        protected static string Read(XElement element) {
            return element?.Value;
        }
    }
}
