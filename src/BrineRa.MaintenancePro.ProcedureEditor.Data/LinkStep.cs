/*
 * Models a step that links to another workflow by ID. It stores that ID and a read-only display
 * name and writes them as LinkID and LinkName after the base step's XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	[TemplateName("Link_Template")]
	public class LinkStep : ConfirmStep
	{
		public LinkStep(IStepCollection parent, Guid id)
			: base(parent, id)
		{
		}

		public LinkStep(IStepCollection parent)
			: this(parent, Guid.NewGuid())
		{
		}

		[Category("Hyperlink")]
		public Guid WorkflowID
		{
			get { return _workflowId; }
			set
			{
				if (_workflowId != value)
				{
					_workflowId = value;
					// WorkflowName is also announced, though this setter leaves its value
					// unchanged.
					OnPropertyChanged(new PropertyChangedEventArgs("WorkflowID"));
					OnPropertyChanged(new PropertyChangedEventArgs("WorkflowName"));
				}
			}
		}

		[Category("Hyperlink")]
		[ReadOnly(true)]
		public string WorkflowName { get; set; }

		private Guid _workflowId;

		public override XElement Serialize()
		{
			XElement element = base.Serialize();
			element.Add(new XElement("LinkID", WorkflowID));
			element.Add(new XElement("LinkName", WorkflowName));
			return element;
		}

		public override void Deserialize(XElement element)
		{
			base.Deserialize(element);
			// Missing elements keep the current values. An unparsable LinkID sets the ID to
			// Guid.Empty, and because the field is written directly, no change notification fires.
			XElement linkId = element.Element("LinkID");
			if (linkId != null)
			{
				Guid.TryParse(linkId.Value, out _workflowId);
			}
			XElement linkName = element.Element("LinkName");
			if (linkName != null)
			{
				WorkflowName = linkName.Value;
			}
		}
	}
}
