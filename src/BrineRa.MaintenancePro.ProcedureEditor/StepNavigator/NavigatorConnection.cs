/*
 * Draws a routed connection line between two controls positioned on a Canvas and exposes its end
 * anchors, their angles and a midpoint label position as bindable properties. UpdatePath (or
 * CreatePath) builds a ConnectorInfo for each end, asks PathFinder for a polyline between them and
 * turns the points into a PathGeometry. Assigning that geometry to ConnectionGeometry samples it
 * for anchors and the label, then raises PropertyChanged for each value that changed. Source and
 * Sink must be placed with Canvas.Left and Canvas.Top and measured before a path is built.
 */
using DiagramDesigner;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace BrineRa.MaintenancePro.ProcedureEditor.StepNavigator
{
    public class NavigatorConnection : Control, INotifyPropertyChanged
    {
        private Point labelPosition;
        private Point anchorPositionSource;
        private double anchorAngleSource;
        private Point anchorPositionSink;
        private double anchorAngleSink;

        private PathGeometry pathGeometry;

        public NavigatorConnection(Control source, Control sink)
        {
            this.Source = source;
            this.Sink = sink;
            // The style comes from application resources by key; if the key is missing or is not a
            // Style, the cast leaves Style null.
            this.Style = Application.Current.Resources["NavigatorConnectionStyle"] as Style;
            source.LayoutUpdated += Connector_LayoutUpdated;
            sink.LayoutUpdated += Connector_LayoutUpdated;
        }

        private void position_changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            ConnectionGeometry = this.CreatePath(Source, Sink);
        }

        public Control Source { get; set; }
        public Control Sink { get; set; }

        public String Text { get; set; }

        public bool AlignLineRight { get; set; }

        void Connector_LayoutUpdated(object sender, EventArgs e)
        {
        }

        public void UpdatePath()
        {
            ConnectionGeometry = this.CreatePath(Source, Sink);
        }

        /// <summary>
        /// The connector sits 10 units outside the item's left or right edge and at half its
        /// height, shifted 5 down for Source and 5 up for any other item. For example, an 80x30
        /// item at (100,40) used as Source on the left gives (90, 40+5+15) = (90,60).
        /// </summary>
        private ConnectorInfo CreateConnectorInfo(Control item, bool isLeft)
        {
            var topLeft = new Point(Canvas.GetLeft(item), Canvas.GetTop(item));
            double yDelta = 5;
            // Source is matched by reference, so only the sink end gets the upward shift.
            if (item != Source)
                yDelta = -5;

            return new ConnectorInfo
            {
                DesignerItemLeft = topLeft.X,
                DesignerItemTop = topLeft.Y,
                DesignerItemSize = new Size(item.ActualWidth, item.ActualHeight),
                Position = new Point(topLeft.X + (isLeft ? -10 : item.ActualWidth + 10), topLeft.Y + yDelta + (item.ActualHeight - (item.ActualHeight / 2))),
                Orientation = isLeft ? ConnectorOrientation.Left : ConnectorOrientation.Right
            };
        }

        /// <summary>
        /// Samples the current geometry at its start, end and middle; it is only called from the
        /// ConnectionGeometry setter after the new geometry is stored.
        /// </summary>
        private void UpdateAnchorPosition()
        {
            Point ptSource, ptTangSource;
            ConnectionGeometry.GetPointAtFractionLength(0, out ptSource, out ptTangSource);

            Point ptSink, ptTangSink;
            ConnectionGeometry.GetPointAtFractionLength(1, out ptSink, out ptTangSink);

            Point ptLabelPosition, ptLabelPositionTan;
            ConnectionGeometry.GetPointAtFractionLength(0.5, out ptLabelPosition, out ptLabelPositionTan);

            // The source angle uses the reversed tangent so it points back out of the line, while
            // the sink angle follows the tangent; a line ending rightward gives a sink angle of 0
            // degrees and a source angle of about 180.
            AnchorAngleSource = Math.Atan2(-ptTangSource.Y, -ptTangSource.X) * (180 / Math.PI);
            AnchorAngleSink = Math.Atan2(ptTangSink.Y, ptTangSink.X) * (180 / Math.PI);
            // Each anchor is pushed five tangent lengths beyond its end of the line, backward at
            // the source and forward at the sink.
            ptSource.Offset(-ptTangSource.X * 5, -ptTangSource.Y * 5);
            ptSink.Offset(ptTangSink.X * 5, ptTangSink.Y * 5);
            AnchorPositionSource = ptSource;
            AnchorPositionSink = ptSink;
            LabelPosition = ptLabelPosition;

        }

        /// <summary>
        /// This and the anchor properties store the value and raise PropertyChanged only when it
        /// differs from the stored one.
        /// </summary>
        public Point LabelPosition
        {
            get { return labelPosition; }
            set
            {
                if (labelPosition != value)
                {
                    labelPosition = value;
                    OnPropertyChanged("LabelPosition");
                }
            }
        }

        public Point AnchorPositionSource
        {
            get
            {
                return anchorPositionSource;
            }
            set
            {
                if (anchorPositionSource != value)
                {
                    anchorPositionSource = value;
                    OnPropertyChanged("AnchorPositionSource");
                }
            }
        }

        public double AnchorAngleSource
        {
            get { return anchorAngleSource; }
            set
            {
                if (anchorAngleSource != value)
                {
                    anchorAngleSource = value;
                    OnPropertyChanged("AnchorAngleSource");
                }
            }
        }

        public Point AnchorPositionSink
        {
            get { return anchorPositionSink; }
            set
            {
                if (anchorPositionSink != value)
                {
                    anchorPositionSink = value;
                    OnPropertyChanged("AnchorPositionSink");
                }
            }
        }

        public double AnchorAngleSink
        {
            get { return anchorAngleSink; }
            set
            {
                if (anchorAngleSink != value)
                {
                    anchorAngleSink = value;
                    OnPropertyChanged("AnchorAngleSink");
                }
            }
        }

        public PathGeometry CreatePath(Control src, Control snk)
        {
            // Both ends are placed on the same side of their items: the right side when
            // AlignLineRight is set, otherwise the left.
            var linePoints = PathFinder.GetConnectionLine(CreateConnectorInfo(src, !AlignLineRight), CreateConnectorInfo(snk, !AlignLineRight), false);
            return CreatePath(linePoints);
        }

        /// <summary>
        /// The first point becomes the figure's start and the rest form one stroked polyline; an
        /// empty list yields a PathGeometry with no figures.
        /// </summary>
        public static PathGeometry CreatePath(List<Point> linePoints)
        {
            var geometry = new PathGeometry();

            if (linePoints.Count() > 0)
            {
                geometry = new PathGeometry();
                var figure = new PathFigure();
                figure.StartPoint = linePoints[0];
                // The first point is taken out of the caller's list, so the list passed in is one
                // point shorter afterwards.
                linePoints.Remove(linePoints[0]);
                figure.Segments.Add(new PolyLineSegment(linePoints, true));
                geometry.Figures.Add(figure);
            }
            return geometry;
        }

        public PathGeometry ConnectionGeometry
        {
            get { return pathGeometry; }
            set
            {
                // Comparison is by reference, so assigning the same geometry object again neither
                // recomputes anchors nor raises a notification.
                if (pathGeometry != value)
                {
                    pathGeometry = value;
                    // Anchors and the label are refreshed before ConnectionGeometry is announced,
                    // so their notifications come first.
                    UpdateAnchorPosition();
                    OnPropertyChanged("ConnectionGeometry");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
