/*
 * Section that fills itself from a DataTemplate: the content loaded from the template is cast to a
 * Block and becomes the section's only block. The content is rebuilt when the element's Loaded
 * event fires and again each time the Template property changes. Each rebuild clears the existing
 * blocks first, so repeated rebuilds do not pile up content.
 */
using System.Windows;
using System.Windows.Documents;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing.FlowDocuments
{
    public class BlockTemplateContent : Section
    {
        private static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(DataTemplate), typeof(BlockTemplateContent), new PropertyMetadata(OnTemplateChanged));

        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public BlockTemplateContent() : base()
        {
            Helpers.FixupDataContext(this);
            Loaded += BlockTemplateContent_Loaded;
        }

        private void BlockTemplateContent_Loaded(object sender, RoutedEventArgs e)
        {
            GenerateContent(Template);
        }

        void GenerateContent(DataTemplate template)
        {
            // Clearing comes before the null check, so setting Template to null leaves the section
            // empty.
            Blocks.Clear();

            if (template == null)
            {
                return;
            }

            // The template's root must be a Block; any other root type makes this cast throw
            // InvalidCastException.
            Blocks.Add((Block)Helpers.LoadDataTemplate(template));
        }

        void OnTemplateChanged(DataTemplate dataTemplate)
        {
            GenerateContent(dataTemplate);
        }

        static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BlockTemplateContent)d).OnTemplateChanged((DataTemplate)e.NewValue);
        }
    }
}
