/*
 * A procedure step that also carries a settable connection type string.
 */
namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
	public interface ITerminateGroupStep : IProcedureStep, IConnectionList {
		string ConnectionType { get; set; }
	}
}
