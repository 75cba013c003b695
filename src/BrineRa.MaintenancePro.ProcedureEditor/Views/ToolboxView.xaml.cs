using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Models;

namespace BrineRa.MaintenancePro.ProcedureEditor.Views
{
    /// <summary>
    /// The step types to add: a double-click adds one to the open flow view, a drag drops one
    /// where it is released.
    /// </summary>
    public partial class ToolboxView : UserControl
    {
        private Point? _dragStart;

        public ToolboxView()
        {
            InitializeComponent();
        }

        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (e.ClickCount == 2)
            {
                _dragStart = null;
                // Routed from the clicked element up to the window, where the loaded flow view
                // has bound AddStep.
                var item = (ToolboxViewModel.ToolboxStepElement)element.DataContext;
                ProcedureCommands.AddStep.Execute(item.ElementType.AssemblyQualifiedName, element);
            }
            else
            {
                _dragStart = e.GetPosition(element);
            }
        }

        private void Item_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var element = (FrameworkElement)sender;
            var offset = e.GetPosition(element) - _dragStart.Value;
            // Small moves, such as those between the clicks of a double-click, start no drag.
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            _dragStart = null;
            DragDrop.DoDragDrop(element, new DataObject(typeof(DiagramDesigner.DragObject), element.DataContext), DragDropEffects.Copy);
        }
    }
}
