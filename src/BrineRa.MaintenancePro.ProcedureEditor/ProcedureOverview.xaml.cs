/*
 * A tab page whose content is defined entirely in its XAML markup.
 */
#nullable disable

using System.Windows.Controls;

namespace BrineRa.MaintenancePro.ProcedureEditor;

/// <summary>
///     Interaktionslogik für ProcedureOverview.xaml
/// </summary>
public partial class ProcedureOverview : TabItem
{
    public ProcedureOverview()
    {
        // Loads the XAML; named elements stay null until this call.
        InitializeComponent();
    }
}
