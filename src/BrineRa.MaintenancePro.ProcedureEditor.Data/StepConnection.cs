using System;
using System.ComponentModel;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// One arrow from a source step to a sink step. The connection type names the outcome it
    /// stands for ("" for the plain next step).
    /// </summary>
    public class StepConnection : INotifyPropertyChanged
    {
        private string _connectionType;

        public StepConnection(Guid connectionId)
        {
            ConnectionId = connectionId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Browsable(false)]
        public Guid ConnectionId { get; set; }

        [Browsable(false)]
        public Guid SinkConnection { get; set; }

        [Browsable(false)]
        public Guid SourceConnection { get; set; }

        [Category("Connection")]
        [Description("The outcome of the source step that this connection follows")]
        public string ConnectionType
        {
            get => _connectionType;
            set
            {
                if (_connectionType == value) return;
                _connectionType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionType)));
                DirtyManager.IsDirty = true;
            }
        }
    }
}
