/*
 * Each drag step moves the DesignerItem's left or top edge, shifting Canvas.Left or Canvas.Top and
 * taking the same amount off the size so the opposite edge stays put, or changes Width or Height
 * alone for a right or bottom thumb. Center or Stretch leaves that axis unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DiagramDesigner.Controls
{
    /// <summary>
    /// Resizes its DesignerItem from the corner or side given by its own alignment, down to the
    /// item's MinWidth and MinHeight. Outside a DesignerCanvas it does nothing.
    /// </summary>
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragDelta += ResizeThumb_DragDelta;
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var item = this.FindAncestor<DesignerItem>();
            var designer = item == null ? null : VisualTreeHelper.GetParent(item) as DesignerCanvas;
            if (designer == null) return;

            if (HorizontalAlignment == HorizontalAlignment.Left)
            {
                // Clamped twice: the edge stops MinWidth short of the right edge and at the
                // canvas's left edge. For example, Left 10, width 100, MinWidth 30 and a drag of
                // -25 give delta -10, so Left becomes 0 and the width 110.
                double delta = Math.Max(Math.Min(e.HorizontalChange, item.ActualWidth - item.MinWidth), -Canvas.GetLeft(item));
                Canvas.SetLeft(item, Canvas.GetLeft(item) + delta);
                item.Width = item.ActualWidth - delta;
            }
            else if (HorizontalAlignment == HorizontalAlignment.Right)
                item.Width = Math.Max(item.MinWidth, item.ActualWidth + e.HorizontalChange);

            if (VerticalAlignment == VerticalAlignment.Top)
            {
                double delta = Math.Max(Math.Min(e.VerticalChange, item.ActualHeight - item.MinHeight), -Canvas.GetTop(item));
                Canvas.SetTop(item, Canvas.GetTop(item) + delta);
                item.Height = item.ActualHeight - delta;
            }
            else if (VerticalAlignment == VerticalAlignment.Bottom)
                item.Height = Math.Max(item.MinHeight, item.ActualHeight + e.VerticalChange);

            // Marked handled so no other DragDelta handler up the tree acts on the same step.
            e.Handled = true;
        }
    }
}
