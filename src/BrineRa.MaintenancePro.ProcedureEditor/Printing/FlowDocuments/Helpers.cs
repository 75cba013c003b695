using System.Windows;
using System.Windows.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.Printing.FlowDocuments
{
    public static class Helpers
    {
        /// <summary>
        /// Binds the element's DataContext to that of the content element it sits in, instead of
        /// inheriting it. An inherited change reaches a bound run while its parent's content is
        /// being walked, and the text the run then changes breaks that walk. The ancestor is found
        /// once the element is in place, after the document has been built.
        /// </summary>
        public static void FixupDataContext(FrameworkContentElement element)
        {
            var binding = new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(FrameworkContentElement), 1)
            };
            element.SetBinding(FrameworkContentElement.DataContextProperty, binding);
        }

        /// <summary>
        /// Creates the template's content. Content written inside a Fragment is returned without
        /// the Fragment.
        /// </summary>
        public static FrameworkContentElement LoadDataTemplate(DataTemplate dataTemplate)
        {
            var content = dataTemplate.LoadContent();

            if (content is Fragment)
                return ((Fragment)content).Content;

            return (FrameworkContentElement)content;
        }
    }
}
