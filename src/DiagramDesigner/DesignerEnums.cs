/*
 * Declares two enumerations: the side a connector sits on (None or one of four edges) and the
 * symbol drawn at a connection end.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiagramDesigner
{
    public enum ConnectorOrientation { None, Left, Top, Right, Bottom }
    public enum ArrowSymbol { None, Arrow, Diamond }
}
