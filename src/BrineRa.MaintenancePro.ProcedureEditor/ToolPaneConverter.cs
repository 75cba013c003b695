using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    /// <summary>
    /// Picks the tools of one pane out of Workspace.Tools by their ToolName. The parameter lists
    /// the names, separated by commas, for example "Properties,Navigator".
    /// </summary>
    class ToolPaneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var names = ((string)parameter).Split(',');
            return (value as IEnumerable<ToolViewModel>)?.Where(t => names.Contains(t.ToolName)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
