using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// The entry of a procedure or group, with one connection to the first step.
    /// </summary>
    [TemplateName("Start_Template")]
    public class StartStep : BaseStep, IStartStep
    {
        public StartStep(IStepCollection parent, Guid id)
            : base(parent, id)
        {
            Title = "Start";
            MaxConnections = 1;
        }

        public StartStep(IStepCollection parent)
            : this(parent, Guid.NewGuid())
        { }
    }
}
