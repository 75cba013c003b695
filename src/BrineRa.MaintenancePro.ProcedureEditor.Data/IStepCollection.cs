/*
 * An enumerable set of procedure steps with lookup by Guid, a start step, and every connection
 * across the steps.
 */
using System;
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public interface IStepCollection : IEnumerable<IProcedureStep> {
		event EventHandler ConnectionsLoaded;
		int StepCount { get; }
		IProcedureStep GetStep(Guid g);
		IStartStep StartStep { get; }
		IEnumerable<StepConnection> AllConnections { get; }
	}
}
