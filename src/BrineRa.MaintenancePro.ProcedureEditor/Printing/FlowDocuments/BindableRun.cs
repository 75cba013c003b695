/*
 * Makes a Run's text bindable: a binding sets the BoundText dependency property, and the
 * property's change callback copies each new value into Run.Text.
 */
using System.Windows;
using System.Windows.Documents;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing.FlowDocuments
{
    public class BindableRun : Run
    {
        public BindableRun()
        {
            Helpers.FixupDataContext(this);
        }

        /// <summary>
        /// Runs whenever BoundText takes a new value, including one from a binding, and assigns it
        /// to Text unchanged, so a null value becomes a null Text.
        /// </summary>
        private static void OnBoundTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Run)d).Text = (string)e.NewValue;
        }

        public static readonly DependencyProperty BoundTextProperty = DependencyProperty.Register("BoundText", typeof(string), typeof(BindableRun), new PropertyMetadata(OnBoundTextChanged));

        public string BoundText
        {
            get
            {
                return (string)GetValue(BoundTextProperty);
            }
            set
            {
                SetValue(BoundTextProperty, value);
            }
        }
    }
}
