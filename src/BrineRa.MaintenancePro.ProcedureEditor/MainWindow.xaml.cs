using System.ComponentModel;
using System.Windows;
using BrineRa.MaintenancePro.ProcedureEditor.Models;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    /// <summary>
    /// The editor's window: menus, toolbar, the document tabs and the tool panes of Workspace.This.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The first use of Workspace.This builds the workspace, which may open the workflow named
        /// on the command line. Its command bindings are added here so every pane reaches them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = Workspace.This;
            CommandBindings.AddRange(Workspace.This.CommandBindings);
        }

        /// <summary>
        /// Cancel on the save question keeps the window open and the user signed in.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Workspace.SaveWorkflow())
            {
                e.Cancel = true;
                Workspace.CancelLogout();
            }
            base.OnClosing(e);
        }
    }
}
