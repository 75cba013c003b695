using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models;

namespace BrineRa.MaintenancePro.ProcedureEditor.Views
{
    /// <summary>
    /// The steps of the current procedure as a tree. Selecting a step selects it in the active
    /// document, and the active document's selection is shown here.
    /// </summary>
    public partial class StepListView : UserControl
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(StepListView),
                                        new PropertyMetadata(SelectedObject_Changed));

        public StepListView()
        {
            InitializeComponent();
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Only steps whose tree items exist, that is inside expanded groups, can be shown
        /// selected. Anything else, such as the procedure itself, leaves the tree as it is.
        /// </summary>
        private static void SelectedObject_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = FindItem(((StepListView)d).Tree, e.NewValue);
            if (item != null)
                item.IsSelected = true;
        }

        private static TreeViewItem FindItem(ItemsControl parent, object step)
        {
            if (parent == null || step == null)
                return null;
            return parent.ItemContainerGenerator.ContainerFromItem(step) as TreeViewItem
                ?? parent.Items.Cast<object>()
                         .Select(i => FindItem(parent.ItemContainerGenerator.ContainerFromItem(i) as ItemsControl, step))
                         .FirstOrDefault(i => i != null);
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var document = Workspace.This.ActiveDocument;
            if (document != null && e.NewValue != null)
                document.SelectedObject = e.NewValue;
        }

        private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var step = Tree.SelectedItem;
            if (step is Procedure)
                ProcedureCommands.OpenGroup.Execute(step, Tree);
            else if (step != null)
                ProcedureCommands.OpenStep.Execute(step, Tree);
        }
    }
}
