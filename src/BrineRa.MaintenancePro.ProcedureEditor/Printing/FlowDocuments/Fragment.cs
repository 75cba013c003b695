/*
 * Element that holds one FrameworkContentElement in its Content dependency property; the
 * ContentProperty attribute lets XAML place flow content directly inside the element.
 */
using System.Windows;
using System.Windows.Markup;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing.FlowDocuments
{
    [ContentProperty("Content")]
    public class Fragment : FrameworkElement
    {
        public FrameworkContentElement Content
        {
            get { return (FrameworkContentElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(FrameworkContentElement), typeof(Fragment));
    }
}
