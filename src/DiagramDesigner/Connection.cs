/*
 * Keeps a connection's drawn route in step with the items at both of its ends. Setting Source or
 * Sink moves the subscriptions to the items' position and size events through Follow and then
 * calls UpdatePath. UpdatePath asks PathFinder for the route points, draws the line with an arrow
 * head and puts the label at half its length. A mouse press either hands a drag of one end to the
 * DesignerCanvas or changes the selection, and MoveEnd puts an end on a new connector.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// An arrow from a Source connector to a Sink connector. Its route follows both items as they
    /// move or resize. Pressing near either end of a selected connection drags that end to another
    /// connector; moving it to another item raises SourceChanged or SinkChanged with that item's ID.
    /// </summary>
    public class Connection : Control, ISelectable
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(Connection), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty PathGeometryProperty =
            DependencyProperty.Register("PathGeometry", typeof(PathGeometry), typeof(Connection));

        public static readonly DependencyProperty LabelPositionProperty =
            DependencyProperty.Register("LabelPosition", typeof(Point), typeof(Connection));

        public event RoutedPropertyChangedEventHandler<Guid> SourceChanged;
        public event RoutedPropertyChangedEventHandler<Guid> SinkChanged;

        /// <summary>
        /// Both fields stay null until the constructor sets them, and UpdatePath draws nothing
        /// while either one is missing.
        /// </summary>
        private Connector source;
        private Connector sink;

        /// <summary>
        /// Setting Source first means the first UpdatePath returns early because sink is still
        /// null, so the route is built once, when Sink is set.
        /// </summary>
        public Connection(Guid id, Connector source, Connector sink)
        {
            ID = id;
            Source = source;
            Sink = sink;
        }

        public Guid ID { get; private set; }

        public Connector Source
        {
            get { return source; }
            // Follow runs before the field is replaced so that it can still unsubscribe from the
            // old end's item; a null value would throw in Follow.
            set { Follow(source, value); source = value; UpdatePath(); }
        }

        public Connector Sink
        {
            get { return sink; }
            set { Follow(sink, value); sink = value; UpdatePath(); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The route as an open figure, then the arrow head at the sink as a closed one.
        /// </summary>
        public PathGeometry PathGeometry
        {
            get { return (PathGeometry)GetValue(PathGeometryProperty); }
            set { SetValue(PathGeometryProperty, value); }
        }

        /// <summary>
        /// Half way along the route, where the template shows the connection type.
        /// </summary>
        public Point LabelPosition
        {
            get { return (Point)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }

        /// <summary>
        /// Puts one end on another connector. The event is raised only when the end changes item.
        /// </summary>
        internal void MoveEnd(Connector connector, bool isSource)
        {
            // Both ids are read before the end is replaced. Moving an end to another connector of
            // the same item, such as from Left to Top, redraws the route but raises no event,
            // because oldId equals newId.
            var oldId = (isSource ? Source : Sink).ParentDesignerItem.ID;
            var newId = connector.ParentDesignerItem.ID;
            if (isSource) Source = connector; else Sink = connector;

            var handler = isSource ? SourceChanged : SinkChanged;
            if (oldId != newId && handler != null)
                handler(this, new RoutedPropertyChangedEventArgs<Guid>(oldId, newId));
        }

        /// <summary>
        /// When both connectors belong to the same item, the handlers are removed and then added
        /// again, so none is attached twice.
        /// </summary>
        private void Follow(Connector oldEnd, Connector newEnd)
        {
            if (oldEnd != null)
            {
                oldEnd.ParentDesignerItem.LeftChanged -= Item_BoundsChanged;
                oldEnd.ParentDesignerItem.TopChanged -= Item_BoundsChanged;
                oldEnd.ParentDesignerItem.SizeChanged -= Item_SizeChanged;
            }
            newEnd.ParentDesignerItem.LeftChanged += Item_BoundsChanged;
            newEnd.ParentDesignerItem.TopChanged += Item_BoundsChanged;
            newEnd.ParentDesignerItem.SizeChanged += Item_SizeChanged;
        }

        /// <summary>
        /// Any change of Left or Top redraws the whole route; there is no partial update.
        /// </summary>
        private void Item_BoundsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdatePath();
        }

        private void Item_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePath();
        }

        private void UpdatePath()
        {
            if (source == null || sink == null) return;

            // PathFinder's points run from the source to the sink, and the code below needs at
            // least two of them, since it reads the last and the one before it.
            var points = PathFinder.GetConnectionLine(source.GetInfo(), sink.GetInfo(), false);
            var line = new PathFigure(points[0], new[] { new PolyLineSegment(points.Skip(1), true) }, false) { IsFilled = false };

            // The arrow head: 10 long and 8 wide, its tip on the sink.
            Point tip = points[points.Count - 1];
            // For example, a final segment from (100,50) to (100,80) gives direction (0,1), side
            // (-4,0) and back (100,70), so the head's corners are (96,70) and (104,70).
            Vector direction = tip - points[points.Count - 2];
            direction.Normalize();
            Vector side = new Vector(-direction.Y, direction.X) * 4;
            Point back = tip - direction * 10;
            var arrow = new PathFigure(tip, new[] { new PolyLineSegment(new[] { back + side, back - side }, true) }, true);

            var geometry = new PathGeometry(new[] { line });
            Point label, tangent;
            // The label point is measured before the arrow figure is added, so half the length is
            // that of the route alone and not of the arrow head's outline.
            geometry.GetPointAtFractionLength(0.5, out label, out tangent);
            geometry.Figures.Add(arrow);
            LabelPosition = label;
            PathGeometry = geometry;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Only a connection placed directly on a DesignerCanvas reacts; otherwise the method
            // leaves after the base handling, without taking focus or marking the event handled.
            var designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer == null) return;

            Point point = e.GetPosition(designer);
            // The source end is tested first, so on a connection whose ends lie within 10 of each
            // other, the source end is the one dragged and the sink stays fixed.
            if (IsSelected && (point - Source.Position).Length < 10)
                designer.BeginConnectionDrag(Sink, this, true);
            else if (IsSelected && (point - Sink.Position).Length < 10)
                designer.BeginConnectionDrag(Source, this, false);
            else if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) != ModifierKeys.None)
            {
                // Shift or Ctrl toggles this connection in the selection. A plain press on a
                // connection that is already selected leaves the selection as it is, so a
                // multi-selection survives the press.
                if (IsSelected)
                    designer.SelectionService.RemoveFromSelection(this);
                else
                    designer.SelectionService.AddToSelection(this);
            }
            else if (!IsSelected)
                designer.SelectionService.SelectItem(this);

            // Marking the press handled keeps it from bubbling on to the canvas's own mouse
            // handling.
            Focus();
            e.Handled = true;
        }
    }
}
