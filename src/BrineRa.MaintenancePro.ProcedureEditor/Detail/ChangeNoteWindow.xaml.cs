/*
 * Modal dialog for a step's note; the caller reads Note after ShowDialog returns true.
 */
using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Detail
{
    /// <summary>
    /// Edits the note of a step.
    /// </summary>
    public partial class ChangeNoteWindow : Window
    {
        public ChangeNoteWindow()
        {
            InitializeComponent();
            // Owner keeps the dialog above the main window.
            Owner = Application.Current.MainWindow;
        }

        public string Note
        {
            get { return NoteText.Text; }
            set { NoteText.Text = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window.
            DialogResult = true;
        }
    }
}
