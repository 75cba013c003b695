/*
 * A connection end point bound to its enclosing DesignerItem. It finds that item once, works out
 * its own canvas position from the item's Canvas.Left, Canvas.Top and actual size, and packs these
 * into a ConnectorInfo that Connection passes to PathFinder. A press either raises a request for a
 * new connector or starts a connection drag on the canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// One of the four named connection points (Left, Top, Right, Bottom) in a DesignerItem's
    /// connector decorator. Dragging from it draws a new connection; double-clicking it raises
    /// ConnectorAddRequestedEvent.
    /// </summary>
    public class Connector : Control
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(ConnectorOrientation), typeof(Connector));

        public static readonly RoutedEvent ConnectorAddRequestedEvent =
            EventManager.RegisterRoutedEvent("ConnectorAddRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Connector));

        private DesignerItem parentDesignerItem;

        public ConnectorOrientation Orientation
        {
            get { return (ConnectorOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public DesignerItem ParentDesignerItem
        {
            // A found item is kept for later calls, but a null result is not, so the lookup runs
            // again until an ancestor item exists.
            get { return parentDesignerItem ?? (parentDesignerItem = this.FindAncestor<DesignerItem>()); }
        }

        /// <summary>
        /// The connector's centre in canvas coordinates: the middle of its side of the item.
        /// </summary>
        public Point Position
        {
            get
            {
                var item = ParentDesignerItem;
                // For an item at Left 100 and Top 40 that is 80 wide and 60 high, Left gives
                // (100,70), Top (140,40), Right (180,70) and Bottom (140,100); an item with no
                // Canvas.Left or Canvas.Top gives NaN coordinates.
                double left = Canvas.GetLeft(item), top = Canvas.GetTop(item);
                switch (Orientation)
                {
                    case ConnectorOrientation.Left: return new Point(left, top + item.ActualHeight / 2);
                    case ConnectorOrientation.Top: return new Point(left + item.ActualWidth / 2, top);
                    case ConnectorOrientation.Right: return new Point(left + item.ActualWidth, top + item.ActualHeight / 2);
                    // The default case serves Bottom and any other orientation value.
                    default: return new Point(left + item.ActualWidth / 2, top + item.ActualHeight);
                }
            }
        }

        /// <summary>
        /// The values are read at the time of the call; Connection asks again on every redraw, so
        /// nothing here goes stale.
        /// </summary>
        internal ConnectorInfo GetInfo()
        {
            var item = ParentDesignerItem;
            return new ConnectorInfo
            {
                DesignerItemLeft = Canvas.GetLeft(item),
                DesignerItemTop = Canvas.GetTop(item),
                DesignerItemSize = new Size(item.ActualWidth, item.ActualHeight),
                Position = Position,
                Orientation = Orientation
            };
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // A second click raises the bubbling request so that an ancestor can handle it, and it
            // starts no drag.
            if (e.ClickCount == 2)
                RaiseEvent(new RoutedEventArgs(ConnectorAddRequestedEvent, this));
            else if (VisualTreeHelper.GetParent(ParentDesignerItem) is DesignerCanvas designer)
                designer.BeginConnectionDrag(this, null, false);

            // The press is always marked handled, so it does not bubble on to the item or the
            // canvas beneath.
            e.Handled = true;
        }
    }
}
