using System;
using System.Windows;

namespace DiagramDesigner
{
    /// <summary>
    /// One child added to or removed from a DesignerCanvas; the other member is null.
    /// </summary>
    public class VisualChildrenChangedEventArgs : EventArgs
    {
        public VisualChildrenChangedEventArgs(DependencyObject objectAdded, DependencyObject objectRemoved)
        {
            ObjectAdded = objectAdded;
            ObjectRemoved = objectRemoved;
        }

        public DependencyObject ObjectAdded { get; private set; }

        public DependencyObject ObjectRemoved { get; private set; }
    }
}
