/*
 * Toolbox pane offering one drag source for each of six step types, each with a display name, a
 * tooltip from the resource strings and a shape template. The pane is enabled only while the
 * workspace has a current procedure, and this is updated whenever that property changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Properties;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    [System.Runtime.InteropServices.Guid("6E648D8F-D4FA-4701-9A02-19C10E8BDC6F")]
    class ToolboxViewModel : ToolViewModel
    {
        public IEnumerable<ToolboxStepElement> Items { get; set; }
        /// <summary>
        /// Starts disabled until a procedure is opened.
        /// </summary>
        private bool _isEnabled = false;

        public ToolboxViewModel() : base("LeftPane", "Toolbox")
        {
            Title = "Toolbox";
            IconSource = new BitmapImage(new Uri(@"pack://application:,,,/Images/list_16xLG.png"));

            // The array order is the order in which the toolbox shows the items.
            Items = new ToolboxStepElement[]{
                new ToolboxStepElement(typeof(StartStep), "Start", Resources.StepDescription_Start),
                new ToolboxStepElement(typeof(ConfirmStep), "Instruction", Resources.StepDescription_Confirm),
                new ToolboxStepElement(typeof(InputStep), "Input", Resources.StepDescription_Input),
                new ToolboxStepElement(typeof(DecisionStep), "Yes/No Decision", Resources.StepDescription_Decision),
                new ToolboxStepElement(typeof(GroupStep), "Group", Resources.StepDescription_Group),
                new ToolboxStepElement(typeof(TerminateGroupStep), "Finish", Resources.StepDescription_Terminator)
            };
            Workspace.This.PropertyChanged += This_PropertyChanged;
        }

        void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Opening a procedure enables the toolbox; a null procedure disables it.
            if (e.PropertyName == "CurrentProcedure")
                IsEnabled = Workspace.This.CurrentProcedure != null;
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Drag payload describing one step type; ElementType carries the step type itself.
        /// </summary>
        public class ToolboxStepElement : DiagramDesigner.DragObject
        {
            public ToolboxStepElement(Type t, string name, string tooltip = null)
            {
                // Only types implementing IProcedureStep are accepted; any other type throws
                // ArgumentException.
                if (!typeof(IProcedureStep).IsAssignableFrom(t))
                    throw new ArgumentException();
                this.Name = name;
                this.ToolTip = tooltip;
                // The template resource for the step type is cast with as, so a resource that is
                // not a Shape leaves Template null.
                this.Template = TemplateHelper.GetResource(TemplateHelper.GetTemplateForStep(t)) as Shape;
                this.ElementType = t;
            }
            public String ToolTip { get; set; }
            public String Name { get; set; }
            public System.Windows.FrameworkElement Template { get; set; }
        }

    }
}
