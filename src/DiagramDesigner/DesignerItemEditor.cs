/*
 * Shows an editing panel beside a designer item, tracking the item's position, hover state and
 * selection. The constructor mirrors the anchor's IsMouseOver into IsMouseOverAnchor. Everything
 * else is wired on Loaded, once the template parts exist, so Close and the buttons work only after
 * loading. Layout passes on the anchor reposition the panel, and deselecting the anchor hides the
 * content border. The display button selects the anchor through its parent canvas before showing
 * the content.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DiagramDesigner
{
    /// <summary>
    /// Editing panel shown beside its anchor item
    /// </summary>
    [TemplatePart(Name = "btnDisplay", Type = typeof (Button))]
    [TemplatePart(Name = "mainContent", Type = typeof (Border))]
    public class DesignerItemEditor : ContentControl, IDesignerAttached
    {
        private Button btnDisplay;
        private Button btnClose;
        private Border mainContent;    

        /// <summary>
        /// Bool property mirroring the anchor's IsMouseOver, kept current by the listener set in
        /// the constructor.
        /// </summary>
        private static readonly DependencyProperty IsMouseOverAnchorProperty;

        static DesignerItemEditor()
        {
            IsMouseOverAnchorProperty = DependencyProperty.Register("IsMouseOverAnchor", typeof (Boolean), typeof (DesignerItemEditor));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItemEditor), new FrameworkPropertyMetadata(typeof(DesignerItemEditor)));
        }

        public DesignerItemEditor(DesignerItem anchor)
        {
            Anchor = anchor;
            // The listener fires only when IsMouseOver changes, not at construction, so
            // IsMouseOverAnchor stays at its default false until the first change.
            SetListener(Anchor, IsMouseOverProperty, typeof(DesignerItem),
                     (c, d) =>
                     {
                         SetValue(IsMouseOverAnchorProperty, Anchor.IsMouseOver);
                     });

            Loaded += DesignerItemEditor_Loaded;
        }

        public Boolean IsMouseOverAnchor
        {
            get { return (Boolean)GetValue(IsMouseOverAnchorProperty); }
            set { SetValue(IsMouseOverAnchorProperty, value); }
        }


        void DesignerItemEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A z-index of 10000 keeps the editor above the other canvas children.
            Canvas.SetZIndex(this, 10000);
            if (Template != null)
            {
                // The visual tree is built first so FindName can locate the named parts.
                ApplyTemplate();

                this.btnDisplay = Template.FindName("btnDisplay", this) as Button;
                if (this.btnDisplay != null)
                {
                    this.btnDisplay.Click += btnDisplay_Click;
                }

                btnClose = Template.FindName("btnClose", this) as Button;
                if (btnClose != null)
                {
                    btnClose.Click += (c, d) =>
                    {
                        Close();
                    };
                }

                // Close, btnDisplay_Click and the selection listener use mainContent without a null
                // check, so the template must supply it.
                mainContent = Template.FindName("mainContent", this) as Border;

                if (Anchor != null)
                {
                    // Each layout pass of the anchor recomputes the editor's position.
                    Anchor.LayoutUpdated += Anchor_LayoutUpdated;

                    SetListener(Anchor, DesignerItem.IsSelectedProperty, typeof (DesignerItem), (c, d) =>
                    {
                        // Only deselection is handled here, so selecting the anchor again leaves
                        // the content hidden until the display button is used.
                        if (!Anchor.IsSelected)
                            mainContent.Visibility = Visibility.Hidden;
                    });
                }
            }
        }

        public void Close()
        {
            mainContent.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selects the anchor through the SelectionService of its parent, which must be a
        /// DesignerCanvas, then shows the content.
        /// </summary>
        void btnDisplay_Click(object sender, RoutedEventArgs e)
        {
            ((Anchor.Parent as DesignerCanvas).SelectionService).SelectItem(Anchor);
            mainContent.Visibility = Visibility.Visible;
        }

        public DesignerItem Anchor { get; set; }

        #region PropertyListener
        /// <summary>
        /// Subscribes handler to value changes of property on target through its
        /// DependencyPropertyDescriptor. If no descriptor exists for that property on targetType,
        /// nothing is subscribed.
        /// </summary>
        public static void SetListener(Object target, DependencyProperty property, Type targetType, EventHandler handler)
        {
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(property, targetType);
            if (dpd != null)
            {
                dpd.AddValueChanged(target, handler);
            }
        }

        #endregion



        /// <summary>
        /// Keep the editor positioned to the right of its anchor
        /// </summary>
        private void Anchor_LayoutUpdated(object sender, EventArgs e)
        {
            // Example: an anchor at Left 100 with ActualWidth 80 puts the editor at Left 180,
            // top-aligned with the anchor.
            Canvas.SetLeft(this, Canvas.GetLeft(Anchor) + Anchor.ActualWidth);
            Canvas.SetTop(this, Canvas.GetTop(Anchor));
        }
    }
}
