/*
 * Side pane that mirrors two pieces of workspace state: the current procedure and the object
 * selected in the active document. When the active document changes, it unhooks from the previous
 * document, hooks the new one's PropertyChanged and copies its selection, so later selection
 * changes in that document flow here too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [System.Runtime.InteropServices.Guid("EC2EB7B8-E8EF-447F-9D74-F73A78511BE9")]
    class StepListViewModel : ToolViewModel, IHasSelectedObject, INotifyPropertyChanged
    {
        public StepListViewModel() : base("LeftPane", "StepList")
        {
            Title = "Step List";
            IconSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/TreeView_713.png"));
            Workspace.This.ActiveDocumentChanged += This_ActiveDocumentChanged;
            Workspace.This.PropertyChanged += This_PropertyChanged;

        }

        void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the procedure change is copied; other workspace properties are ignored.
            if (e.PropertyName == "CurrentProcedure")
                CurrentProcedure = Workspace.This.CurrentProcedure;
        }

        void This_ActiveDocumentChanged(object sender, System.EventArgs e)
        {
            // Activating this pane itself, or having no active document, keeps the last selection
            // instead of clearing it.
            if (Workspace.This.ActiveDocument == null || Workspace.This.ActiveDocument == this)
                return;
            if (_selectedSource != null)
            {
                // Detaching first stops the old document from still pushing its selection here.
                _selectedSource.PropertyChanged -= _selectedSource_PropertyChanged;
            }
            _selectedSource = Workspace.This.ActiveDocument;

            _selectedSource.PropertyChanged += _selectedSource_PropertyChanged;
            this.SelectedObject = _selectedSource.SelectedObject;

        }

        void _selectedSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change re-reads the selection; the setter's equality check drops
            // repeats without notifying.
            this.SelectedObject = (sender as IHasSelectedObject).SelectedObject;
        }

        private IHasSelectedObject _selectedSource;

        private object _selectedObject;
        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                if (_selectedObject != value)
                {
                    _selectedObject = value;
                    RaisePropertyChanged("SelectedObject");
                }
            }
        }

        private Procedure _currentProcedure = null;
        public Procedure CurrentProcedure
        {
            get
            {
                return _currentProcedure;
            }
            set
            {
                if (_currentProcedure != value)
                {
                    _currentProcedure = value;
                    RaisePropertyChanged("CurrentProcedure");
                }
            }
        }
    }
}
