/*
 * Draws an outline for a designer item using the application's Outline_Style resource, and keeps
 * itself one z-level below the item whenever the item's Canvas ZIndex changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DiagramDesigner
{
    /// <summary>
    /// Outline shown behind its anchor item
    /// </summary>
    internal class DesignerSelector : Border, IDesignerAttached
    {
        public DesignerSelector(DesignerItem anchor)
        {
            Anchor = anchor;
            Style = Application.Current.Resources["Outline_Style"] as Style;    
            DesignerItemEditor.SetListener(Anchor, Panel.ZIndexProperty, typeof (Canvas), (c, d) =>
            {
                // Example: an anchor moved to z 5 puts the outline at 4.
                Canvas.SetZIndex(this, Canvas.GetZIndex(Anchor) - 1);
            });
        }

        #region IDesignerAttached Members

        public DesignerItem Anchor { get; set; }

        #endregion
    }
}
