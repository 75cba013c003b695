using System;
using System.Collections.Generic;
using System.Windows;

namespace DiagramDesigner
{
    /// <summary>
    /// Orthogonal routes between two connectors.
    /// </summary>
    public static class PathFinder
    {
        /// <summary>
        /// Length of the straight leg out of each connector before the first bend.
        /// </summary>
        private const double Margin = 15;

        /// <summary>
        /// Leaves the source straight out of its side and enters the sink straight into its side,
        /// with one bend between a horizontal and a vertical side, else two; a route that would run
        /// back through the items goes round them instead. The points run from source.Position to
        /// sink.Position; with omitEndLegs the two end legs are left out, so the route runs between
        /// the points one Margin out from each connector.
        /// </summary>
        public static List<Point> GetConnectionLine(ConnectorInfo source, ConnectorInfo sink, bool omitEndLegs)
        {
            Point start = Outside(source), end = Outside(sink);
            bool startHorizontal = IsHorizontal(source.Orientation), endHorizontal = IsHorizontal(sink.Orientation);
            var points = new List<Point> { start };

            if (startHorizontal != endHorizontal)
            {
                points.Add(startHorizontal ? new Point(end.X, start.Y) : new Point(start.X, end.Y));
            }
            else if (startHorizontal)
            {
                if (source.Orientation == sink.Orientation)
                {
                    double x = source.Orientation == ConnectorOrientation.Left ? Math.Min(start.X, end.X) : Math.Max(start.X, end.X);
                    points.Add(new Point(x, start.Y));
                    points.Add(new Point(x, end.Y));
                }
                else if ((source.Orientation == ConnectorOrientation.Right) == (end.X >= start.X))
                {
                    points.Add(new Point((start.X + end.X) / 2, start.Y));
                    points.Add(new Point((start.X + end.X) / 2, end.Y));
                }
                else
                {
                    // Pointing away from each other: pass below both items.
                    double y = Math.Max(source.DesignerItemTop + source.DesignerItemSize.Height, sink.DesignerItemTop + sink.DesignerItemSize.Height) + Margin;
                    points.Add(new Point(start.X, y));
                    points.Add(new Point(end.X, y));
                }
            }
            else
            {
                if (source.Orientation == sink.Orientation)
                {
                    double y = source.Orientation == ConnectorOrientation.Top ? Math.Min(start.Y, end.Y) : Math.Max(start.Y, end.Y);
                    points.Add(new Point(start.X, y));
                    points.Add(new Point(end.X, y));
                }
                else if ((source.Orientation != ConnectorOrientation.Top) == (end.Y >= start.Y))
                {
                    points.Add(new Point(start.X, (start.Y + end.Y) / 2));
                    points.Add(new Point(end.X, (start.Y + end.Y) / 2));
                }
                else
                {
                    // Pointing away from each other: pass right of both items.
                    double x = Math.Max(source.DesignerItemLeft + source.DesignerItemSize.Width, sink.DesignerItemLeft + sink.DesignerItemSize.Width) + Margin;
                    points.Add(new Point(x, start.Y));
                    points.Add(new Point(x, end.Y));
                }
            }

            points.Add(end);
            if (!omitEndLegs)
            {
                points.Insert(0, source.Position);
                points.Add(sink.Position);
            }
            return points;
        }

        private static bool IsHorizontal(ConnectorOrientation orientation)
        {
            return orientation == ConnectorOrientation.Left || orientation == ConnectorOrientation.Right;
        }

        private static Point Outside(ConnectorInfo info)
        {
            switch (info.Orientation)
            {
                case ConnectorOrientation.Left: return new Point(info.Position.X - Margin, info.Position.Y);
                case ConnectorOrientation.Top: return new Point(info.Position.X, info.Position.Y - Margin);
                case ConnectorOrientation.Right: return new Point(info.Position.X + Margin, info.Position.Y);
                case ConnectorOrientation.Bottom: return new Point(info.Position.X, info.Position.Y + Margin);
                default: return info.Position;
            }
        }
    }
}
