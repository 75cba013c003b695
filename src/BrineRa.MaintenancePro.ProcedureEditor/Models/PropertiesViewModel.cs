/*
 * Properties tool pane that tracks the selected object of the active document. When the active
 * document changes, the pane detaches its handler from the old document, copies the new document's
 * SelectedObject, and listens to that document's PropertyChanged to copy it again later. A null
 * active document is ignored, so the last selection and subscription are kept. The pane icon is
 * loaded from a resource in the application assembly.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [Guid("973C6C3E-7254-4C64-8D78-F3B54AEB7BA9")]
    class PropertiesViewModel : ToolViewModel
    {
        private object _selectedObject = null;
        private IHasSelectedObject _currentModel = null;

        public PropertiesViewModel()
            : base("Properties", "Properties")
        {
            Title = "Properties";
            IconSource = new BitmapImage(new Uri("pack://application:,,,/Images/properties_16xLG.png"));
            Workspace.This.ActiveDocumentChanged += This_ActiveDocumentChanged;
        }

        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }

            set
            {
                // Uses reference equality, so re-setting the same instance fires no
                // PropertyChanged.
                if (this._selectedObject != value)
                {
                    this._selectedObject = value;
                    this.RaisePropertyChanged("SelectedObject");
                }
            }
        }

        void This_ActiveDocumentChanged(object sender, EventArgs e)
        {
            if (Workspace.This.ActiveDocument == null)
                return;

            if (_currentModel != null)
            {
                // The old document must be detached, or its later changes would still replace this
                // pane's selection.
                _currentModel.PropertyChanged -= _currentModel_PropertyChanged;
            }

            _currentModel = Workspace.This.ActiveDocument;
            // The selection is taken straight away instead of waiting for the document's first
            // change notification.
            this.SelectedObject = _currentModel.SelectedObject;
            _currentModel.PropertyChanged += _currentModel_PropertyChanged;
        }

        void _currentModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SelectedObject = _currentModel.SelectedObject;
        }
    }
}
