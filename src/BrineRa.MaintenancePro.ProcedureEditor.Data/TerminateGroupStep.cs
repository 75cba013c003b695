using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// The end of a procedure, or one exit of a group. It has no outgoing connection; inside a
    /// group, its ConnectionType names the group's connection that is followed from here.
    /// </summary>
    [TemplateName("Terminate_Template")]
    public class TerminateGroupStep : BaseStep, ITerminateGroupStep
    {
        private string _connectionType = "";

        public TerminateGroupStep(IStepCollection parent, Guid id)
            : base(parent, id)
        {
            Title = "Finish";
            MaxConnections = 0;
        }

        public TerminateGroupStep(IStepCollection parent)
            : this(parent, Guid.NewGuid())
        { }

        [Category("Group")]
        [Description("The exit of the enclosing group that this finish leads to")]
        public string ConnectionType
        {
            get => _connectionType;
            set
            {
                if (_connectionType == value) return;
                _connectionType = value;
                OnPropertyChanged(nameof(ConnectionType));
            }
        }

        public override XElement Serialize()
        {
            var element = base.Serialize();
            element.Add(new XElement("ConnectionType", ConnectionType));
            return element;
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
            DeserializeElement(element.Element("ConnectionType"), ref _connectionType);
        }
    }
}
