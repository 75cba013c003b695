/*
 * Holds the shared routed commands of the procedure editor as static instances. XAML and
 * code-behind refer to the same objects when invoking these commands and when attaching
 * CommandBindings that handle them.
 */
using System.Windows.Input;
namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public static class ProcedureCommands
    {

        /// <summary>
        /// Routing matches handlers to commands by instance, so every command source and every
        /// CommandBinding must use these exact fields. They are created without names or input
        /// gestures; any shortcut keys have to be attached separately.
        /// </summary>
        public static RoutedCommand AddStep = new RoutedCommand();
        public static RoutedCommand OpenGroup = new RoutedCommand();
        public static RoutedCommand OpenStep = new RoutedCommand();
        public static RoutedCommand ImportGroup = new RoutedCommand();
        public static RoutedCommand SaveLayout = new RoutedCommand();
        public static RoutedCommand LoadLayout = new RoutedCommand();
        public static RoutedCommand ResetLayout = new RoutedCommand();
        public static RoutedCommand PublishWorkflow = new RoutedCommand();
        public static RoutedCommand Logout = new RoutedCommand();

        public static RoutedCommand ExportToZip = new RoutedCommand();
        public static RoutedCommand ImportFromServer = new RoutedCommand();
        public static RoutedCommand ImportFromZip = new RoutedCommand();

        public static RoutedCommand Validate = new RoutedCommand();
        public static RoutedCommand ValidateOptions = new RoutedCommand();

        public static RoutedCommand ApplicationExit = new RoutedCommand();
        public static RoutedCommand ApplicationLogout = new RoutedCommand();

        public static RoutedCommand DisplayXML = new RoutedCommand();
        public static RoutedCommand SetLinkStep = new RoutedCommand();
        public static RoutedCommand SetInputMultiChoice = new RoutedCommand();
        public static RoutedCommand Branch = new RoutedCommand();
        public static RoutedCommand OpenMetadata = new RoutedCommand();
        public static RoutedCommand DuplicateStep = new RoutedCommand();
    }
}
