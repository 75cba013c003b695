using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DiagramDesigner.Controls
{
    /// <summary>
    /// Dragging a selected item's thumb moves every selected item by the same amount, never past
    /// the canvas's top or left edge. Outside a DesignerCanvas it does nothing.
    /// </summary>
    public class DragThumb : Thumb
    {
        public DragThumb()
        {
            DragDelta += DragThumb_DragDelta;
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var item = this.FindAncestor<DesignerItem>();
            var designer = item == null ? null : VisualTreeHelper.GetParent(item) as DesignerCanvas;
            if (designer == null || !item.IsSelected) return;

            var items = designer.SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
            double deltaX = Math.Max(e.HorizontalChange, -items.Min(i => Canvas.GetLeft(i)));
            double deltaY = Math.Max(e.VerticalChange, -items.Min(i => Canvas.GetTop(i)));
            foreach (var i in items)
            {
                Canvas.SetLeft(i, Canvas.GetLeft(i) + deltaX);
                Canvas.SetTop(i, Canvas.GetTop(i) + deltaY);
            }

            // Moves change no child's size, so the canvas is told to measure its extent again.
            designer.InvalidateMeasure();
            e.Handled = true;
        }
    }
}
