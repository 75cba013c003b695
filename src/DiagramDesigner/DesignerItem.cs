/*
 * Defines the WPF item that sits on a DesignerCanvas as a box in the diagram. Its static
 * constructor registers the item's dependency properties and attached templates and points the
 * default style key at this type. Changes to Canvas.Left, Canvas.Top, Width and Height are
 * forwarded as separate events. File drops are turned into DropResourceEventArgs carrying the
 * dropped paths and this item's ID, then passed to one static command shared by every item. A
 * mouse press updates selection through the parent canvas's SelectionService, and an error list
 * raises change notifications for the properties computed from it.
 */
namespace DiagramDesigner
{
    using DiagramDesigner.Controls;
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// These attributes name the parts a control template for this item is expected to supply;
    /// nothing in this class looks those parts up by name.
    /// </summary>
    [TemplatePart(Name="PART_DragThumb", Type=typeof(DragThumb))]
    [TemplatePart(Name="PART_ResizeDecorator", Type=typeof(Control))]
    [TemplatePart(Name="PART_ConnectorDecorator", Type=typeof(Control))]
    [TemplatePart(Name="PART_StepNumber", Type=typeof(Control))]
    public class DesignerItem : ContentControl, ISelectable, IGroupable, IHasErrors, INotifyPropertyChanged
    {
        /// <summary>
        /// The four size and position events are raised only from OnPropertyChanged, one event for
        /// each property.
        /// </summary>
        public event DependencyPropertyChangedEventHandler HeightChanged;
        public event DependencyPropertyChangedEventHandler LeftChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event DependencyPropertyChangedEventHandler TopChanged;
        public event DependencyPropertyChangedEventHandler WidthChanged;

        /// <summary>
        /// Assigned only by the constructor and exposed read-only through ID, so an item keeps one
        /// identity for its lifetime.
        /// </summary>
        private Guid id;
        public static readonly DependencyProperty ParentIDProperty;
        public static readonly DependencyProperty IsGroupProperty;
        public static readonly DependencyProperty IsSelectedProperty;
        /// <summary>
        /// Wraps IsDragConnectionOverProperty, which defaults to false.
        /// </summary>
        public bool IsDragConnectionOver
        {
            get
            {
                return (bool) GetValue(IsDragConnectionOverProperty);
            }
            set
            {
                SetValue(IsDragConnectionOverProperty, value);
            }
        }
        
        public bool IsHighlighted
        {
            get
            {
                return (bool) GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }
        
        public static readonly DependencyProperty IsHighlightedProperty;
        public static readonly DependencyProperty DragThumbTemplateProperty;
        public static readonly DependencyProperty StepNumberTemplateProperty;
        public static readonly DependencyProperty ConnectorDecoratorTemplateProperty;
        public static readonly DependencyProperty IsDragConnectionOverProperty;
        /// <summary>
        /// Backing field for ErrorList; HasErrors and ErrorText are computed from it each time they
        /// are read.
        /// </summary>
        private IList<string> _errorList;
        
        public Guid ID
        {
            get
            {
                return this.id;
            }
        }
		
        public Guid ParentID
        {
            get
            {
                return (Guid)GetValue(ParentIDProperty);
            }
            set
            {
                SetValue(ParentIDProperty, value);
            }
        }
        
        public bool IsGroup
        {
            get
            {
                return (bool)GetValue(IsGroupProperty);
            }
            set
            {
                SetValue(IsGroupProperty, value);
            }
        }
        
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// These accessors work on any UIElement because the templates are registered as attached
        /// properties with no metadata, so an unset template reads as null.
        /// </summary>
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }

        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }

        public static ControlTemplate GetStepNumberTemplate(UIElement element)
        {
            return (ControlTemplate) element.GetValue(StepNumberTemplateProperty);
        }

        public static void SetStepNumberTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(StepNumberTemplateProperty, value);
        }

        public static ControlTemplate GetConnectorDecoratorTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(ConnectorDecoratorTemplateProperty);
        }

        public static void SetConnectorDecoratorTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(ConnectorDecoratorTemplateProperty, value);
        }

        /// <summary>
        /// Static, so one command serves every DesignerItem; while it is null, file drops are still
        /// marked handled but nothing runs.
        /// </summary>
        public static ICommand DropResourceCommand { get; set; }

        static DesignerItem()
        {
            // ParentID and IsGroup are registered without metadata, so they start at the default
            // values of their types.
            ParentIDProperty = DependencyProperty.Register("ParentID", typeof(Guid), typeof(DesignerItem));
            IsGroupProperty = DependencyProperty.Register("IsGroup", typeof(bool), typeof(DesignerItem));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));
            IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(DesignerItem), new PropertyMetadata(false));
            DragThumbTemplateProperty = DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(DesignerItem));
            StepNumberTemplateProperty = DependencyProperty.RegisterAttached("StepNumberTemplate", typeof(ControlTemplate), typeof(DesignerItem));
            ConnectorDecoratorTemplateProperty = DependencyProperty.RegisterAttached("ConnectorDecoratorTemplate", typeof(ControlTemplate), typeof(DesignerItem));
            IsDragConnectionOverProperty = DependencyProperty.Register("IsDragConnectionOver", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));
            // Makes WPF look for a style keyed by the DesignerItem type instead of the
            // ContentControl style, so the item's template must come from such a style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        public DesignerItem(Guid id)
        {
            // Without AllowDrop the item would receive none of the drag and drop overrides below.
            this.AllowDrop = true;
            this.id = id;
            Loaded += DesignerItem_Loaded;
        }
        
        /// <summary>
        /// Each item created this way gets a fresh random Guid as its ID.
        /// </summary>
        public DesignerItem()
            : this(Guid.NewGuid())
        {
        }

        /// <summary>
        /// Marks only file drags as handled, which stops the tunnelling event before it reaches
        /// elements inside the item; other data formats pass through untouched.
        /// </summary>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            e.Handled = true;
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Handled is set only when the command exists and CanExecute accepts the args. The
            // args are rebuilt on every drag-over event, so CanExecute sees this item's ID
            // together with the current file list.
            base.OnPreviewDragOver(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            if (DropResourceCommand == null)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop) && DropResourceCommand.CanExecute(CreateDropResourceArgs(e)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles any drop into this element.
        /// </summary>
        /// <param name="e">The drag event data.</param>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            // A file drop is marked handled before the command check, so it is consumed here even
            // when no command is set.
            e.Handled = true;

            if (DropResourceCommand != null)
                DropResourceCommand.Execute(CreateDropResourceArgs(e));
        }



        /// <summary>
        /// Normalises the FileDrop payload to an array. A single string "a.txt" becomes { "a.txt"
        /// }, a string[] is used as it is, and any other object becomes a one-element array holding
        /// its ToString text.
        /// </summary>
        DropResourceEventArgs CreateDropResourceArgs(DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop);
            var files = data is string
                ? new[] {(string) data}
                : (data is string[] ? (string[]) data : new[] {data.ToString()});

            return new DropResourceEventArgs(this.ID, files);
        }

        public bool HasErrors
        {
            // An empty list counts as no errors, the same as a null list.
            get { return ErrorList != null && ErrorList.Count > 0; }
        }

        /// <summary>
        /// Setting this raises no notification; bindings see a new value only when ErrorList is
        /// next replaced.
        /// </summary>
        public bool IsOnlyWarnings { get; set; }

        public string ErrorText
        {
            // Joins the entries with newlines, so { "a", "b" } gives "a\nb". A null list gives
            // null and an empty list gives "".
            get { return ErrorList != null? string.Join("\n", ErrorList) : null; }
        }

        public IList<string> ErrorList
        {
            get { return _errorList; }
            set
            {
                // The check compares references, so adding to the current list raises nothing;
                // assigning a new list instance is needed to refresh bindings.
                if (value != _errorList)
                {
                    _errorList = value;

                    if (PropertyChanged != null)
                    {
                        // The computed properties depend on the list, so their notifications are
                        // raised alongside it.
                        PropertyChanged(this, new PropertyChangedEventArgs("ErrorList"));
                        PropertyChanged(this, new PropertyChangedEventArgs("HasErrors"));
                        PropertyChanged(this, new PropertyChangedEventArgs("ErrorText"));
                        PropertyChanged(this, new PropertyChangedEventArgs("IsOnlyWarnings"));
                    }
                }
            }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);


            // Canvas.Left and Canvas.Top are attached properties set on this item, so their
            // changes also arrive through this override. Any other property only reaches the base
            // class.
            if (e.Property == Canvas.LeftProperty)
            {
                if (this.LeftChanged != null) 
                    this.LeftChanged(this, e);
            }
            else if (e.Property == Canvas.TopProperty)
            {
                if (this.TopChanged != null) 
                    this.TopChanged(this, e);
            }

            else if (e.Property == WidthProperty)
            {
                if (this.WidthChanged != null) 
                    this.WidthChanged(this, e);
            }
            else if (e.Property == HeightProperty)
            {
                if (this.HeightChanged != null) 
                    this.HeightChanged(this, e);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Only the direct visual parent is checked; if it is not a DesignerCanvas, the
            // selection and focus are left unchanged.
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

            // update selection
            if (designer != null)
            {
                // Shift or Ctrl toggles this item in or out of the current selection.
                if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) != ModifierKeys.None)
                {
                    if (this.IsSelected)
                    {
                        designer.SelectionService.RemoveFromSelection(this);
                    }
                    else
                    {
                        designer.SelectionService.AddToSelection(this);
                    }

                }
                else if (!this.IsSelected)
                {
                    // A plain press on an unselected item hands it to SelectItem.
                    designer.SelectionService.SelectItem(this);
                }
                else if (this.IsSelected)
                {
                    // A plain press on an item that is already selected leaves the selection as it
                    // is and skips Focus.
                    e.Handled = false;
                    return;
                }
                this.Focus();
            }

            // Handled is cleared explicitly even if base code set it, so the tunnelling press
            // still reaches elements inside the item.
            e.Handled = false;
        }

        #region ISelectable Members

        /// <summary>
        /// The explicit interface member forwards to the element's own DataContext, so ISelectable
        /// callers read and write the same value as bindings do.
        /// </summary>
        object ISelectable.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }
		#endregion // End of ISelectable Members


        private void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
