using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Detail
{
    /// <summary>
    /// Edits the fixed choices of a selection input, one per line.
    /// </summary>
    public partial class ChangeMultiChoiceWindow : Window
    {
        public ChangeMultiChoiceWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        public string Choices
        {
            get { return ChoicesText.Text; }
            set { ChoicesText.Text = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
