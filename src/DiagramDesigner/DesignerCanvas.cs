using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// The drawing surface: DesignerItems, each with a DesignerSelector outline behind it, and the
    /// Connections between them. Every child added or removed is reported by VisualChildrenChanged.
    /// </summary>
    public partial class DesignerCanvas : Canvas
    {
        private static readonly string[] ConnectorNames = { "Left", "Top", "Right", "Bottom" };
        private static readonly Pen BandPen = new Pen(Brushes.SteelBlue, 1) { DashStyle = DashStyles.Dash };
        private static readonly Brush BandBrush = new SolidColorBrush(Color.FromArgb(0x20, 0x46, 0x82, 0xB4));

        private readonly ScaleTransform zoom = new ScaleTransform();

        // Rubber band: its start point. Connection drag: the end that stays, the connection whose
        // other end moves (null while drawing a new one), which end that is, and the item under the
        // mouse.
        private Point? bandStart;
        private Connector dragFixedEnd;
        private Connection dragConnection;
        private bool dragMovesSource;
        private DesignerItem dragOverItem;
        private Point dragPoint;

        public event EventHandler<VisualChildrenChangedEventArgs> VisualChildrenChanged;

        public DesignerCanvas()
        {
            SelectionService = new SelectionService();
            LayoutTransform = zoom;
            Background = Brushes.Transparent;
            Focusable = true;
        }

        public SelectionService SelectionService { get; private set; }

        public double ZoomValue
        {
            get { return zoom.ScaleX; }
            set { zoom.ScaleX = zoom.ScaleY = value; }
        }

        /// <summary>
        /// Adds an item showing content at position. Without a size the item takes the content's
        /// Width and Height; the content then stretches with the item.
        /// </summary>
        public DesignerItem AddElement(Guid id, object dataContext, UIElement content, Point position, Size? size)
        {
            var item = new DesignerItem(id) { DataContext = dataContext, Content = content };
            var element = content as FrameworkElement;
            if (size.HasValue)
            {
                item.Width = size.Value.Width;
                item.Height = size.Value.Height;
            }
            else if (element != null)
            {
                item.Width = element.Width;
                item.Height = element.Height;
            }
            if (element != null)
                element.Width = element.Height = double.NaN;

            SetLeft(item, position.X);
            SetTop(item, position.Y);
            Children.Add(new DesignerSelector(item));
            Children.Add(item);
            return item;
        }

        /// <summary>
        /// Adds a connection between the named connectors ("Left", "Top", "Right", "Bottom") of two
        /// items already on the canvas.
        /// </summary>
        public Connection AddConnection(Guid connectionId, Guid sourceItemId, string sourceAnchor, Guid sinkItemId, string sinkAnchor)
        {
            var connection = new Connection(connectionId, GetConnector(GetItem(sourceItemId), sourceAnchor), GetConnector(GetItem(sinkItemId), sinkAnchor));
            Children.Add(connection);
            return connection;
        }

        /// <summary>
        /// Removes every connection that starts or ends on the item.
        /// </summary>
        public void RemoveConnections(Guid itemId)
        {
            foreach (var connection in Children.OfType<Connection>().Where(c => c.Source.ParentDesignerItem.ID == itemId || c.Sink.ParentDesignerItem.ID == itemId).ToList())
                Children.Remove(connection);
        }

        /// <summary>
        /// Removes the selected connections, then the selected items with their outlines and
        /// connections.
        /// </summary>
        public void DeleteCurrentSelection()
        {
            var selection = SelectionService.CurrentSelection.ToList();
            SelectionService.ClearSelection();

            foreach (var connection in selection.OfType<Connection>())
                Children.Remove(connection);

            foreach (var item in selection.OfType<DesignerItem>())
            {
                RemoveConnections(item.ID);
                foreach (var selector in Children.OfType<DesignerSelector>().Where(s => s.Anchor == item).ToList())
                    Children.Remove(selector);
                Children.Remove(item);
            }
        }

        /// <summary>
        /// Ends a rubber band or connection drag in progress without completing it.
        /// </summary>
        public void ClearBand()
        {
            bandStart = null;
            dragFixedEnd = null;
            dragConnection = null;
            SetDragOverItem(null);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            InvalidateVisual();
        }

        /// <summary>
        /// Starts dragging a connection end from fixedEnd; the drop picks the nearest connector of
        /// the item under the mouse.
        /// </summary>
        internal void BeginConnectionDrag(Connector fixedEnd, Connection connection, bool movesSource)
        {
            dragFixedEnd = fixedEnd;
            dragConnection = connection;
            dragMovesSource = movesSource;
            dragPoint = fixedEnd.Position;
            CaptureMouse();
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (VisualChildrenChanged != null)
                VisualChildrenChanged(this, new VisualChildrenChangedEventArgs(visualAdded, visualRemoved));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Source != this) return;

            // A press on the empty canvas clears the selection and starts a rubber band.
            SelectionService.ClearSelection();
            Focus();
            bandStart = dragPoint = e.GetPosition(this);
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!bandStart.HasValue && dragFixedEnd == null) return;

            dragPoint = e.GetPosition(this);
            if (dragFixedEnd != null)
                SetDragOverItem(GetItemAt(dragPoint));
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            Point point = e.GetPosition(this);
            Point? start = bandStart;
            Connector fixedEnd = dragFixedEnd;
            Connection connection = dragConnection;
            bool movesSource = dragMovesSource;
            ClearBand();

            if (start.HasValue)
            {
                var band = new Rect(start.Value, point);
                foreach (var item in Children.OfType<DesignerItem>().Where(i => band.Contains(new Rect(GetLeft(i), GetTop(i), i.ActualWidth, i.ActualHeight))))
                    SelectionService.AddToSelection(item);
                foreach (var c in Children.OfType<Connection>().Where(c => band.Contains(c.PathGeometry.Bounds)))
                    SelectionService.AddToSelection(c);
            }
            else if (fixedEnd != null)
            {
                // No connection from an item to itself.
                var target = GetItemAt(point);
                if (target == null || target == fixedEnd.ParentDesignerItem) return;

                var end = ConnectorNames.Select(n => GetConnector(target, n)).OrderBy(c => (c.Position - point).Length).First();
                if (connection == null)
                    Children.Add(new Connection(Guid.NewGuid(), fixedEnd, end));
                else
                    connection.MoveEnd(end, movesSource);
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (e.OriginalSource == this)
                ClearBand();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (bandStart.HasValue)
                dc.DrawRectangle(BandBrush, BandPen, new Rect(bandStart.Value, dragPoint));
            else if (dragFixedEnd != null)
                dc.DrawLine(BandPen, dragFixedEnd.Position, dragPoint);
        }

        /// <summary>
        /// Large enough for every child, so the ScrollViewer reaches them all, with room for the
        /// routes that pass round the items.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = new Size();
            foreach (UIElement element in InternalChildren)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double left = GetLeft(element), top = GetTop(element);
                size.Width = Math.Max(size.Width, (double.IsNaN(left) ? 0 : left) + element.DesiredSize.Width);
                size.Height = Math.Max(size.Height, (double.IsNaN(top) ? 0 : top) + element.DesiredSize.Height);
            }
            return new Size(size.Width + 20, size.Height + 20);
        }

        /// <summary>
        /// Each outline is laid over its item; Outline_Style's negative margin makes it stand out
        /// around it.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            base.ArrangeOverride(arrangeSize);
            foreach (var selector in InternalChildren.OfType<DesignerSelector>())
                selector.Arrange(new Rect(new Point(GetLeft(selector.Anchor), GetTop(selector.Anchor)), selector.Anchor.DesiredSize));
            return arrangeSize;
        }

        private DesignerItem GetItem(Guid id)
        {
            return Children.OfType<DesignerItem>().First(i => i.ID == id);
        }

        private DesignerItem GetItemAt(Point point)
        {
            var item = (InputHitTest(point) as DependencyObject).FindAncestor<DesignerItem>();
            return item != null && VisualTreeHelper.GetParent(item) == this ? item : null;
        }

        private static Connector GetConnector(DesignerItem item, string name)
        {
            item.ApplyTemplate();
            var decorator = (Control)item.Template.FindName("PART_ConnectorDecorator", item);
            decorator.ApplyTemplate();
            return (Connector)decorator.Template.FindName(name, decorator);
        }

        private void SetDragOverItem(DesignerItem item)
        {
            if (dragOverItem != null)
                dragOverItem.IsDragConnectionOver = false;
            dragOverItem = item;
            if (item != null)
                item.IsDragConnectionOver = true;
        }
    }
}
