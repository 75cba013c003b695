using System.Windows;

namespace DiagramDesigner
{
    /// <summary>
    /// What PathFinder needs to know about one end of a connection: the item's bounds and the
    /// connector's position and side.
    /// </summary>
    public class ConnectorInfo
    {
        public double DesignerItemLeft { get; set; }
        public double DesignerItemTop { get; set; }
        public Size DesignerItemSize { get; set; }
        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
    }
}
