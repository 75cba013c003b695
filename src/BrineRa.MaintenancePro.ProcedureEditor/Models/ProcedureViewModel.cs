using System.ComponentModel;
using System.Windows.Input;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    /// <summary>
    /// Document pane for the workflow or one of its groups, drawn by ProcedureFlowView. The
    /// selection starts on the procedure itself.
    /// </summary>
    class ProcedureViewModel : PaneViewModel, IHasSelectedObject
    {
        private RelayCommand _closeCommand;

        public ProcedureViewModel(Procedure procedure)
        {
            Procedure = procedure;
            Title = procedure.Title;
            // Only a group's tab closes here; File > Close closes the workflow itself.
            CanClose = procedure is GroupStep;
            SelectedObject = procedure;
            procedure.PropertyChanged += Procedure_PropertyChanged;
        }

        public Procedure Procedure { get; private set; }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(p => Workspace.This.CloseDocumentPane(this))); }
        }

        private void Procedure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Procedure.Title))
                Title = Procedure.Title;
        }
    }
}
