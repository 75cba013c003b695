using System.ComponentModel;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for bound views.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
