using DiagramDesigner;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    /// <summary>
    /// Raises PropertyChanged so bound views follow changes to the selected object.
    /// </summary>
    interface IHasSelectedObject : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The selected Diagram Item or Diagram Connection.
        /// </summary>
        object SelectedObject { get; set; }
    }
}
