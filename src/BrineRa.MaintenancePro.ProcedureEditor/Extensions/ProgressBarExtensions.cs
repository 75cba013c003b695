using System.Windows.Controls;

namespace BrineRa.MaintenancePro.ProcedureEditor.Extensions
{
    public static class ProgressBarExtensions
    {
        /// <summary>
        /// Sets the bar to a percentage of its range. Values past 100 are held at Maximum by the bar.
        /// </summary>
        public static void SetPercent(this ProgressBar progressBar, double percentage)
        {
            progressBar.Value = progressBar.Minimum + (progressBar.Maximum - progressBar.Minimum) * percentage / 100;
        }
    }
}
