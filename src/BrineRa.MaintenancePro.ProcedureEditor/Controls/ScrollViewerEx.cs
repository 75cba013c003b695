/*
 * Makes a ScrollViewer's offsets bindable dependency properties that work in both directions.
 * Setting VerticalScrollPosition or HorizontalScrollPosition scrolls the viewer through the
 * property-changed callbacks. Scrolling the viewer writes the new offsets back into those
 * properties through the ScrollChanged handler. The _bSuspendEvents flag separates the two paths,
 * so a write-back never turns into another scroll request.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrineRa.MaintenancePro.ProcedureEditor.Controls
{
    public class ScrollViewerEx : ScrollViewer
    {
        public double VerticalScrollPosition
        {
            get
            {
                return (double)GetValue(VerticalScrollPositionProperty);
            }

            set
            {
                SetValue(VerticalScrollPositionProperty, value);
            }
        }

        public double HorizontalScrollPosition
        {
            get
            {
                return (double)GetValue(HorizontalScrollPositionProperty);
            }

            set
            {
                SetValue(HorizontalScrollPositionProperty, value);
            }
        }

        /// <summary>
        /// Metadata with only a callback leaves the default value at 0.0. The callback runs only
        /// when the value actually changes, so assigning the current offset again does not scroll.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollPositionProperty = DependencyProperty.Register("VerticalScrollPosition",
                                                                                                                typeof(double),
                                                                                                                typeof(ScrollViewerEx),
                                                                                                                new PropertyMetadata(VerticalChangedCallback));

        public static readonly DependencyProperty HorizontalScrollPositionProperty = DependencyProperty.Register("HorizontalScrollPosition",
                                                                                                                    typeof(double),
                                                                                                                    typeof(ScrollViewerEx),
                                                                                                                    new PropertyMetadata(HorizontalChangedCallback));

        /// <summary>
        /// True only while ScrollViewerEx_ScrollChanged copies the viewer's offsets into the
        /// properties.
        /// </summary>
        private bool _bSuspendEvents;

        /// <summary>
        /// ScrollViewer keeps offsets within its scrollable range. Setting 500 on content that can
        /// scroll only to 300 moves the viewer to 300, and the resulting ScrollChanged writes 300
        /// back into the property.
        /// </summary>
        private static void VerticalChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerEx viewer = d as ScrollViewerEx;
            if (viewer != null && viewer._bSuspendEvents == false)
                viewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        private static void HorizontalChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerEx viewer = d as ScrollViewerEx;
            if (viewer != null && viewer._bSuspendEvents == false)
                viewer.ScrollToHorizontalOffset((double)e.NewValue);
        }

        public ScrollViewerEx()
        {
            ScrollChanged += ScrollViewerEx_ScrollChanged;
        }

        /// <summary>
        /// ScrollChanged also fires for extent and viewport changes; both offsets are rewritten
        /// each time. The flag is raised before both assignments and cleared after them, so neither
        /// callback calls ScrollTo while the values come from the viewer itself.
        /// </summary>
        private void ScrollViewerEx_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _bSuspendEvents = true;
            VerticalScrollPosition = e.VerticalOffset;
            HorizontalScrollPosition = e.HorizontalOffset;
            _bSuspendEvents = false;
        }
    }
}
