using System;
using System.Windows;
using System.Windows.Media;

namespace DiagramDesigner
{
    public static class DesignerExtensions
    {
        /// <summary>
        /// Extension form of DesignerItemEditor.SetListener.
        /// </summary>
        public static void SetListener(this DependencyObject target, DependencyProperty property, Type targetType, EventHandler handler)
        {
            DesignerItemEditor.SetListener(target, property, targetType, handler);
        }

        /// <summary>
        /// The nearest visual ancestor of type T, the element itself included; null if there is none.
        /// </summary>
        internal static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return element as T;
        }
    }
}
