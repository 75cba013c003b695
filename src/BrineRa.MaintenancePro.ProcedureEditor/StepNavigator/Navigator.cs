#nullable disable

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DiagramDesigner;
using BrineRa.MaintenancePro.ProcedureEditor.Data;

namespace BrineRa.MaintenancePro.ProcedureEditor.StepNavigator;

/// <summary>
///     StepNavigator class for the Layout of the <see cref="ProcedureEditor" />.
/// </summary>
public class Navigator : Canvas
{
    /// <summary>
    ///     Padding between components.
    /// </summary>
    private const double PADDING = 15;

    /// <summary>
    ///     CurrentStep Dependency Property.
    /// </summary>
    public static readonly DependencyProperty CurrentStepProperty = DependencyProperty.Register("CurrentStep",
        typeof(IProcedureStep), typeof(Navigator), new PropertyMetadata(CurrentStep_Changed));

    /// <summary>
    ///     Orientation Dependency Property.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
        typeof(Orientation), typeof(Navigator), new PropertyMetadata(Orientation.Vertical, Orientation_Changed));

    /// <summary>
    ///     Initializes a new instance of the <see cref="Navigator" /> class.
    /// </summary>
    public Navigator()
    {
        Loaded += Navigator_Loaded;
    }

    /// <summary>
    ///     Gets or sets the selected <see cref="IProcedureStep" /> in the associated <see cref="ProcedureEditor" />
    /// </summary>
    public IProcedureStep CurrentStep
    {
        get => GetValue(CurrentStepProperty) as IProcedureStep;
        set => SetValue(CurrentStepProperty, value);
    }

    /// <summary>
    ///     Gets or sets the orientation.
    /// </summary>
    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    /// <summary>
    ///     Gets the zoom value.
    /// </summary>
    public double ZoomValue
    {
        get => 1;
    }

    /// <summary>
    ///     Property Change handler for <see cref="CurrentStep" />.
    /// </summary>
    /// <param name="d">
    ///     The source of the event.
    /// </param>
    /// <param name="e">
    ///     The event arguments.
    /// </param>
    private static void CurrentStep_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Moves the connection-list subscription from the old step to the new one, so the map
        // redraws only for the shown step and the old step does not keep this navigator alive.
        if (e.OldValue != null)
            (e.OldValue as IProcedureStep).ConnectionListChanged -= ((d as Navigator).Connections_Changed);
        if (e.NewValue != null) (e.NewValue as IProcedureStep).ConnectionListChanged += ((d as Navigator).Connections_Changed);
        (d as Navigator).LayoutCanvas();
    }

    /// <summary>
    ///     Event handler for changed connection lists.
    /// </summary>
    private void Connections_Changed(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Any add or remove in the current step's connections rebuilds the whole canvas instead of
        // patching it.
        LayoutCanvas();
    }

    /// <summary>
    ///     Property Change handler for <see cref="Navigator.Orientation" />.
    /// </summary>
    private static void Orientation_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as Navigator).InvalidateMeasure();
    }

    /// <summary>
    ///     Called when the navigator has been loaded.
    /// </summary>
    private void Navigator_Loaded(object sender, RoutedEventArgs e)
    {
        LayoutCanvas();
    }

    /// <summary>
    ///     Layouts the canvas and create the needed all children based on the
    ///     selected <see cref="IProcedureStep" />
    /// </summary>
    private void LayoutCanvas()
    {
        // Every layout starts from an empty canvas; all items and connections are created anew, so
        // state on earlier items is lost.
        Children.Clear();

        if (CurrentStep == null)
        {
            Children.Add(new Label { Content = "No step selected" });
            return;
        }

        // Predecessors are the sibling steps in the same parent with at least one connection whose
        // sink is the current step; each is added once however many such connections it has.
        List<DesignerItem> predecessors = CurrentStep.Parent.Select(step => new
            {
                step,
                hasConn = step.ConnectionList.Where(conn => conn.SinkConnection == CurrentStep.ID).FirstOrDefault() != null
            })
            .Where(c => c.hasConn)
            .Select(c => c.step).Select(p => AddDesignerItem(p)).ToList();


        // The current step is added after its predecessors, so the arrange pass, which places
        // items in child order, puts it below or to the right of them.
        DesignerItem dItem = AddDesignerItem(CurrentStep);
        dItem.IsHighlighted = true;

        // The counter runs on across both loops, so incoming and outgoing lines alternate sides
        // together; for example two predecessors take 0 and 1, and the first successor gets 2,
        // aligned right.
        int align = 0;
        foreach (DesignerItem predecessor in predecessors)
            Children.Add(new NavigatorConnection(predecessor, dItem) { AlignLineRight = align++ % 2 == 0 });

        List<StepConnection>
            connections = CurrentStep.ConnectionList.ToList();
        // Connections beyond MaxConnections are not drawn, and a step with no limit (a decision)
        // has all of them drawn; with fewer connections than the maximum the remaining slots are
        // skipped.
        for (int i = 0; i < (CurrentStep.MaxConnections ?? connections.Count); i++)
            if (i < connections.Count)
            {
                StepConnection conn = connections[i];
                // A sink not found in the parent is still passed on, and CreateDesignerItem then
                // builds an empty item with an empty ID.
                IProcedureStep childItem = CurrentStep.Parent.GetStep(conn.SinkConnection);
                DesignerItem childItemUI = AddDesignerItem(childItem);
                Children.Add(new NavigatorConnection(dItem, childItemUI)
                {
                    AlignLineRight = align++ % 2 == 0,
                    Text = conn.ConnectionType == null ? "" : conn.ConnectionType.ToString()
                });
            }
    }

    /// <summary>
    ///     Adds a blank <see cref="Label" /> to the <see cref="Canvas" />
    ///     to allow user to add the first <see cref="IProcedureStep" />.
    /// </summary>
    private Control AddBlankItem()
    {
        Label label = new();
        label.Content = "Double click to add step";
        label.Style = Application.Current.Resources["Blank_Style"] as Style;
        Children.Add(label);
        return label;
    }

    /// <summary>
    ///     Adds a <see cref="DesignerItem" /> for the <see cref="IProcedureStep" /> to the canvas.
    /// </summary>
    /// <param name="source">The <see cref="IProcedureStep" /> to add.</param>
    private DesignerItem AddDesignerItem(IProcedureStep source)
    {
        DesignerItem dItem = CreateDesignerItem(source);
        // Hovering selects the item and leaving deselects it, so selection here tracks only the
        // mouse.
        dItem.SetListener(IsMouseOverProperty, typeof(UIElement), (c, d) => { dItem.IsSelected = dItem.IsMouseOver; });
        Children.Add(dItem);

        return dItem;
    }

    /// <summary>
    ///     Creates a <see cref="DesignerItem" /> for the specified <see cref="IProcedureStep" />.
    /// </summary>
    /// <param name="step">The <see cref="IProcedureStep" />.</param>
    /// <returns>A <see cref="DesignerItem" /> representing the <see cref="IProcedureStep" />.</returns>
    private DesignerItem CreateDesignerItem(IProcedureStep step)
    {
        // A null step gives an item with Guid.Empty and no content.
        DesignerItem dItem = new(step == null ? Guid.Empty : step.ID);

        dItem.DataContext = step;
        if (step != null)
        {
            // Steps without a specific template fall back to the confirm step template.
            dItem.Content = Application.Current.Resources[TemplateHelper.GetTemplateForStep(step) ?? "Confirm_Template"] as UIElement;
        }

        // The template must be applied before its named parts can be looked up; removing the
        // connector template stops connections being dragged from the map.
        dItem.ApplyTemplate();
        if (dItem.Template != null)
        {
            (dItem.Template.FindName("PART_ConnectorDecorator", dItem) as Control).Template = null;
            (dItem.Template.FindName("PART_DragThumb", dItem) as Control).Cursor = Cursors.Hand;
        }

        dItem.MouseDoubleClick += dItem_MouseDoubleClick;


        return dItem;
    }

    /// <summary>
    ///     Called when a mouse doubleclick on a <see cref="DesignerItem" /> occured
    /// </summary>
    private void dItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        IProcedureStep pStep = (sender as DesignerItem).DataContext as IProcedureStep;
        // A Procedure opens as a group, any other step as a single step; items without a step do
        // nothing.
        if (pStep is Procedure)
            ProcedureCommands.OpenGroup.Execute(pStep, null);
        else if (pStep != null)
            ProcedureCommands.OpenStep.Execute(pStep, null);
    }

    /// <summary>
    ///     Measure the child elements of the <see cref="Navigator" />.
    /// </summary>
    /// <param name="constraint">
    ///     The constraint size.  This is the "upper limit" of the return value.
    /// </param>
    /// <returns>
    ///     A desired size.
    /// </returns>
    protected override Size MeasureOverride(Size constraint)
    {
        return MeasureItems(constraint);
    }

    /// <summary>
    ///     Arrange all the children of the <see cref="Navigator" />.
    /// </summary>
    /// <param name="arrangeSize">
    ///     The size that this <see cref="UIElement" /> should use to arrange its child elements.
    /// </param>
    /// <returns>
    ///     A <see cref="Size" /> that represents the arranged size of this <see cref="UIElement" />
    ///     and its descendants.
    /// </returns>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        double midX = arrangeSize.Width / 2;
        double midY = arrangeSize.Height / 2;

        double top = 0;
        double left = 0;

        // Connection lines are skipped here; they are placed from their endpoints after the base
        // arrange.
        foreach (UIElement u in Children.Cast<UIElement>().Where(c => !(c is NavigatorConnection)))
        {
            if (Orientation == Orientation.Horizontal)
            {
                SetLeft(u, left);
                SetTop(u, midY - (u.DesiredSize.Height / 2));
            }
            else
            {
                SetLeft(u, midX - (u.DesiredSize.Width / 2));
                SetTop(u, top);
            }

            // Both offsets grow on every pass, but only the one for the current orientation is
            // read.
            left += u.DesiredSize.Width + PADDING;
            top += u.DesiredSize.Height + PADDING;
        }

        Size result = base.ArrangeOverride(arrangeSize);


        // Paths are refreshed only after the base arrange, so they use the item positions set
        // above.
        foreach (NavigatorConnection n in Children.OfType<NavigatorConnection>()) n.UpdatePath();

        return result;
    }

    protected Size MeasureItems(Size constraint)
    {
        Size size = base.MeasureOverride(constraint);
        if (Children.Count == 0)
            return size;

        // Starting at minus the padding cancels the gap added after the last item; for example
        // items 40 and 60 high give -15+55+75 = 115, which is 40+15+60.
        double width = -PADDING;
        double height = -PADDING;

        foreach (UIElement u in Children.Cast<UIElement>().Where(c => !(c is NavigatorConnection)))
        {
            width += u.DesiredSize.Width + PADDING;
            height += u.DesiredSize.Height + PADDING;
        }

        // Only the stacking direction is reported; the cross dimension is 0, so the parent decides
        // the width or height.
        return Orientation == Orientation.Vertical ? new Size(0, height) : new Size(width, 0);
    }
}
