using System.Windows;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the main window, whose first use of Workspace.This may already load the
        /// workflow named on the command line, so layouts are read from the start.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            DesignerData.LoadDesignerData = true;
            base.OnStartup(e);
        }

        /// <summary>
        /// A logout-exit that was not cancelled clears the sign-in without the logged-out message.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (Workspace.ShouldLogout)
            {
                new LoginModel().Logout(true);
            }
            base.OnExit(e);
        }
    }
}
