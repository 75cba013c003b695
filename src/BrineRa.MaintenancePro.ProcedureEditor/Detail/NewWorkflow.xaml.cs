/*
 * Modal dialog that collects the settings for a new workflow. It offers three built-in templates,
 * preselects the first and proposes a default folder; Browse replaces the folder with one picked
 * in a Windows Forms folder browser. OK closes the dialog only when a template, a folder and a
 * file name are present, after which the caller reads the properties. WorkflowTemplate pairs a
 * template name with its description and derives the embedded resource name from that name.
 */
using System;
using System.IO;
using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Detail
{
    /// <summary>
    /// Asks for the template, folder, file name, author and description of a new workflow. The
    /// workflow goes into the folder SelectedPath\Filename.
    /// </summary>
    public partial class NewWorkflow : Window
    {
        public NewWorkflow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // Names here must match the embedded template resources, since ResName is built from
            // them.
            TemplateList.ItemsSource = new[]
            {
                new WorkflowTemplate("Blank", Properties.Resources.TemplateDescription_Blank),
                new WorkflowTemplate("Pipe", Properties.Resources.TemplateDescription_Pipe),
                new WorkflowTemplate("Sample", Properties.Resources.TemplateDescription_Sample)
            };
            // Preselecting Blank means SelectedItem is set from the start.
            TemplateList.SelectedIndex = 0;
            // Only proposes the path; the folder is not created here.
            PathText.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Workflows");
        }

        public WorkflowTemplate SelectedItem => TemplateList.SelectedItem as WorkflowTemplate;
        public string SelectedPath => PathText.Text;
        public string Filename => FilenameText.Text;
        public string Author => AuthorText.Text;
        public string Description => DescriptionText.Text;

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Starts at the current text; cancelling leaves the text unchanged.
            var browser = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Where to create the Workflow?",
                ShowNewFolderButton = true,
                SelectedPath = PathText.Text
            };
            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathText.Text = browser.SelectedPath;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Without a folder and a name there is no workflow folder to extract into.
            if (SelectedItem == null || string.IsNullOrWhiteSpace(SelectedPath) || string.IsNullOrWhiteSpace(Filename))
            {
                MessageBox.Show("Choose a template, a folder and a file name", "New Workflow", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }

    /// <summary>
    /// A template that the build zips from Templates\Name and embeds under ResName.
    /// </summary>
    public class WorkflowTemplate
    {
        public WorkflowTemplate(string name, string description)
        {
            Name = name;
            Description = description;
            // Example: "Pipe" gives "BrineRa.MaintenancePro.ProcedureEditor.Templates.Pipe.zip".
            ResName = "BrineRa.MaintenancePro.ProcedureEditor.Templates." + name + ".zip";
        }

        public string Name { get; }
        public string Description { get; }
        public string ResName { get; }
    }
}
