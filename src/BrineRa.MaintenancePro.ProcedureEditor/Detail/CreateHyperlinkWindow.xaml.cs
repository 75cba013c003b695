/*
 * Modal dialog asking for a link's name and URL; OK closes it only when both are filled.
 */
using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Detail
{
    /// <summary>
    /// Asks for a link's name, which names its .url asset, and its address.
    /// </summary>
    public partial class CreateHyperlinkWindow : Window
    {
        public CreateHyperlinkWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        public string HyperlinkName => NameText.Text;
        public string URL => UrlText.Text;

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty; the dialog stays open, and the URL's form is
            // not checked.
            if (string.IsNullOrWhiteSpace(HyperlinkName) || string.IsNullOrWhiteSpace(URL))
            {
                MessageBox.Show("Enter a name and a URL", "Add Hyperlink", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
