/*
 * Tool pane that mirrors the selected object of whichever document is active. On each
 * active-document change it unsubscribes from the previous document, copies the new document's
 * SelectedObject, and subscribes to its PropertyChanged. Any property change on that document
 * copies the selection again. When there is no active document, the previous document and its
 * subscription stay in place.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [Guid("10F5ACEE-5399-4265-AC79-A77031444834")]
    class NavigatorViewModel : ToolViewModel
    {
        private object _selectedObject = null;
        private IHasSelectedObject _currentModel = null;

        public NavigatorViewModel()
            : base("Navigator", "Navigator")
        {
            Title = "Navigator";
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
                // This is a reference comparison, so re-assigning the same object raises no
                // notification even though every document property change calls this setter.
                if (_selectedObject != value)
                {
                    _selectedObject = value;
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
                // The handler is removed from the old document first; otherwise a hidden document
                // could still overwrite the selection.
                _currentModel.PropertyChanged -= _currentModel_PropertyChanged;
            }

            _currentModel = Workspace.This.ActiveDocument;
            // The selection is copied before subscribing, so the pane is correct even when the new
            // document never raises PropertyChanged.
            this.SelectedObject = _currentModel.SelectedObject;
            _currentModel.PropertyChanged += _currentModel_PropertyChanged;
        }

        void _currentModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This fires for every property of the document, not only SelectedObject; the setter's
            // equality check filters out the rest.
            this.SelectedObject = _currentModel.SelectedObject;
        }
    }
}
