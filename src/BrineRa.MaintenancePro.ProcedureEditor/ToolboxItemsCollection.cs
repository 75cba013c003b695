#nullable disable

using System.Collections.ObjectModel;
using System.Windows.Shapes;

namespace BrineRa.MaintenancePro.ProcedureEditor;

/// <summary>
///     Collection of <see cref="Shape" /> that can be uses
///     as visual representation of the tool items in the toolbox.
/// </summary>
internal class ToolboxItemsCollection : ObservableCollection<Shape>
{
}
