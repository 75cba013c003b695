/*
 * Defines a procedure step with its title, description, note, numbering, designer data, parent
 * collection and next step, and raises an event when its connections change; Serialize and
 * Deserialize convert it to and from XML.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public interface IProcedureStep : IConnectionList{
		event NotifyCollectionChangedEventHandler ConnectionListChanged;
		/// <summary>
		/// Also declared by IConnectionList, so one public ID property satisfies both interfaces.
		/// </summary>
		Guid ID { get; set; }
		IStepCollection Parent { get; }
		string DisplayName { get; }
		string StepNumber { get; set; }
		int[] StepNumberParts { get; }
		DesignerData DesignerData { get; set; }
		string Description { get; set; }
		string Title { get; set; }
		string Note { get; set; }
		IProcedureStep NextStep { get; }

		XElement Serialize();
		void Deserialize(XElement element);
	}
}
