/*
 * Describes something that owns step connections, with an optional connection limit, a connection
 * count and an ordering of connection types.
 */
using System;
using System.Collections.Generic;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public interface IConnectionList {
		Guid ID { get; set; }
		int? MaxConnections { get; }
		IEnumerable<string> ConnectionTypeOrder { get; set; }
		string PrimaryConnectionType { get; }
		ICollection<StepConnection> ConnectionList { get; }
		int ConnectionCount { get; }
	}
}
