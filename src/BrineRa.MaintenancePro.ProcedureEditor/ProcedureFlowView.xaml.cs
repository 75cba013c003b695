/*
 * Shows a procedure's steps as items and their connections as arrows on the MyDesigner canvas, and
 * keeps that canvas and the Procedure model in step with each other. Canvas events (arrows drawn,
 * re-pointed or deleted; items removed, moved or resized) are written into the procedure, while
 * the procedure's ConnectionsChanged removals and resets are applied back to the canvas. The
 * _pendingLoad flag is the shared switch that stops these handlers from writing when the view
 * itself is rebuilding or re-pointing arrows. LayoutProcedure rebuilds the whole canvas on Loaded
 * and when CurrentProcedure is assigned while loaded; Unloaded stores zoom and arrow anchors into
 * the procedure's designer data and detaches from window and model. Copy and paste by step ID, CSV
 * group import, toolbox drops and the zoom slider sit on top of the same AddStep-then-AddElement
 * path.
 */
using DiagramDesigner;
using BrineRa.MaintenancePro.ProcedureEditor.Controls;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrineRa.MaintenancePro.ProcedureEditor
{
    /// <summary>
    /// Interaction logic for ProcedureFlowView.xaml
    /// </summary>
    public partial class ProcedureFlowView : Grid
    {
        public ProcedureFlowView()
        {
            Unloaded += ProcedureFlowView_Unloaded;

            InitializeComponent();

            MyDesigner.VisualChildrenChanged += MyDesigner_VisualChildrenChanged;
            MyDesigner.SelectionService.SelectedObjectsChanged += SelectionService_SelectedObjectsChanged;

            // The Ctrl+OemPlus and Ctrl+OemMinus gestures are added to the shared
            // NavigationCommands objects, while the bindings that act on them live on MyDesigner,
            // so they fire only when focus is inside the designer.
            MyDesigner.CommandBindings.Add(new CommandBinding(NavigationCommands.IncreaseZoom, IncreaseZoom_Executed));
            NavigationCommands.IncreaseZoom.InputGestures.Add(new KeyGesture(Key.OemPlus, ModifierKeys.Control));

            MyDesigner.CommandBindings.Add(new CommandBinding(NavigationCommands.DecreaseZoom, DecreaseZoom_Executed));
            NavigationCommands.DecreaseZoom.InputGestures.Add(new KeyGesture(Key.OemMinus, ModifierKeys.Control));

            MyDesigner.CommandBindings.Add(new CommandBinding(ProcedureCommands.ImportGroup, ImportGroup_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            Loaded += ProcedureFlowView_Loaded;
            Unloaded += ProcedureFlowView_Unloaded;
            AddHandler(Connector.ConnectorAddRequestedEvent, new RoutedEventHandler(Connector_AddRequested));
            zoomSlider.ValueChanged += zoomSlider_ValueChanged;
            // Sets the designer's zoom directly from the slider's starting value; ValueChanged is
            // not raised here, so no zoom is written into the procedure yet.
            MyDesigner.ZoomValue = zoomSlider.Value;

            // The binding is built once and kept in a field so the same instance can be added to
            // the window on Loaded and removed on Unloaded; its parameter must be a type name
            // string for AddStep.
            _addStepBinding = new CommandBinding(ProcedureCommands.AddStep, (s, e) => AddStep((string)e.Parameter));
            _dropResourceCommand = new RelayCommand(p => DropResource((DropResourceEventArgs)p));
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only step IDs are copied, not the steps: selected arrows are filtered out because
            // their DataContext is not a step, and paste later looks the IDs up again in the live
            // procedure tree.
            var clipboardData = JsonConvert.SerializeObject
                (SelectionService.CurrentSelection.Where(c => c.DataContext is IProcedureStep)
                                                  .Select(c => c.DataContext as IProcedureStep)
                                                  .Select(i => i?.ID).ToList(), Formatting.Indented);

            Clipboard.SetData(JsonDataFormat.Name, clipboardData);
        }

        private void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // True for any selection, including arrows only; such a copy puts an empty list on the
            // clipboard, and paste then finds no steps and returns.
            e.CanExecute = SelectionService.CurrentSelection.Any();
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With the parameter "Mouse" the pasted group is placed relative to the cursor;
            // otherwise copies keep their original positions apart from collision nudging.
            var useMousePosition = "Mouse".Equals(e.Parameter);
            var dropData = Clipboard.GetData(JsonDataFormat.Name);
            if (dropData == null) return;

            var list = JsonConvert.DeserializeObject<string[]>(dropData.ToString());

            // find top level procedure since it could be pasted in a group step
            var proc = CurrentProcedure;
            // A group is both a Procedure and a step, so the loop climbs through parents until it
            // reaches a procedure that is not a step; a parent that is not a Procedure ends with
            // null and the paste is dropped.
            while (proc is IProcedureStep step)
                proc = step.Parent as Procedure;

            if (proc == null) return;

            // The search covers every step of the top-level tree, so steps copied from any group
            // can be pasted into the current one; IDs whose step no longer exists are skipped, and
            // Guid.Parse throws on a string that is not a GUID.
            var steps = list.Select(i => proc.AllSteps.FirstOrDefault(j => j.ID == Guid.Parse(i)))
                            .Where(i => i != null)
                            .ToList();
            if (steps.Count == 0) return;

            var dupSteps = steps.DuplicateStep(CurrentProcedure).ToList();
            // The smallest X and Y among the copies form the group's top-left corner; subtracting
            // them shifts the group while keeping the spacing between its steps.
            var minX = dupSteps.Where(i => i.DesignerData != null).Min(i => i.DesignerData.Position.X);
            var minY = dupSteps.Where(i => i.DesignerData != null).Min(i => i.DesignerData.Position.Y);

            if (useMousePosition)
            {
                var currentPosition = Mouse.GetPosition(MyDesigner);

                // Worked example: leftmost copy at X 200 and cursor at X 300 gives minX = 200 -
                // (300 - 60) = -40, so the offset is +40 and that copy lands at 240, which is 60
                // left of the cursor; without the mouse it lands at X 0.
                minX -= (int)currentPosition.X - 60;
                minY -= (int)currentPosition.Y - 40;
            }

            // Dispatcher processing stays suspended until the block ends, so all copies and arrows
            // are added before any queued layout or input runs.
            using (var preventUpdate = Dispatcher.DisableProcessing())
            {
                foreach (var copyStep in dupSteps)
                {
                    if (copyStep.DesignerData != null)
                    {
                        copyStep.DesignerData.OffsetPosition(new System.Drawing.Point(-minX, -minY));

                        // Only an exact position match with a step already in the top-level tree
                        // counts as a collision; each hit moves the copy 10 right and 10 down,
                        // e.g. (0,0) taken and (10,10) taken ends at (20,20).
                        while(CollidesStep(proc, copyStep.DesignerData.Position))
                            copyStep.DesignerData.OffsetPosition(new System.Drawing.Point(10, 10));
                    }

                    // The model gets the step before the canvas gets its item, matching the order
                    // used by AddStep and OnDrop.
                    CurrentProcedure.AddStep(copyStep);
                    AddElement(copyStep);
                }

                // The copies' connections are already in the model: only their arrows are drawn.
                _pendingLoad = true;
                foreach (var conn in dupSteps.SelectMany(i => i.ConnectionList))
                    MyDesigner.AddConnection(conn.ConnectionId, conn.SourceConnection, "Bottom", conn.SinkConnection, "Top").DataContext = conn;
                _pendingLoad = false;

                MyDesigner.ClearBand();
            }
        }

        private static bool CollidesStep(Procedure parent, System.Drawing.Point newPositon)
        {
            return parent.AllSteps.Any(i => i.DesignerData.Position == newPositon);
        }

        private static void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Clipboard.ContainsData(JsonDataFormat.Name);
        }

        /// <summary>
        /// The slider is the single zoom source: buttons and shortcuts move the slider, and this
        /// handler pushes the value to the designer and records it as an invariant-culture string
        /// in the active procedure's Extra data.
        /// </summary>
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MyDesigner.ZoomValue = e.NewValue;
            _activeProcedure.DesignerData.Extra["Zoom"] = e.NewValue.ToString(CultureInfo.InvariantCulture);
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelection();
        }

        private void ImportGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv"
            };

            // The dialog filter does not stop a typed file name with another extension, so the
            // extension is checked again, ignoring case.
            if (ofd.ShowDialog() != true) return;

            var ext = Path.GetExtension(ofd.FileName);
            if (!string.Equals(ext, ".csv", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("CSV Files Only");
                return;
            }

            // Any failure while opening or parsing the file is shown in full, exception text and
            // stack included; the group is only added once GroupStepFromCSV has returned.
            try
            {
                using (var file = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read))
                {
                    var group = GroupStep.GroupStepFromCSV(CurrentProcedure, file);
                    CurrentProcedure.AddStep(group);
                    AddElement(group);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error opening CSV");
            }
        }

        private void Procedure_RefreshRequested(object sender, EventArgs e)
        {
            RefreshSteps();
        }

        private void Procedure_SaveRequested(object sender, EventArgs e)
        {
            SaveDesignerData();
        }

        private void DecreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom_Out(this, null);
        }

        private void IncreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom_In(this, null);
        }

        /// <summary>
        /// Only the first selected element is used: an item maps to its step, an arrow to its
        /// StepConnection, and an empty selection to the procedure itself.
        /// </summary>
        private void SelectionService_SelectedObjectsChanged(object sender, EventArgs e)
        {
            var selected = MyDesigner.SelectionService.CurrentSelection.FirstOrDefault();
            if (selected != null && selected is DesignerItem)
                SelectedObject = ((DesignerItem)selected).DataContext;
            else if (selected != null && selected is Connection)
                SelectedObject = ((Connection)selected).DataContext;
            else
                SelectedObject = CurrentProcedure;
        }

        private void Connector_AddRequested(object sender, RoutedEventArgs e)
        {
        }

        private void ProcedureFlowView_Loaded(object sender, RoutedEventArgs e)
        {
            // LayoutProcedure clears the canvas and its selection, so the selection is captured
            // first; assigning it back runs SelectedObject_Changed only if the value changed in
            // the meantime.
            var selectedObject = SelectedObject;

            // Unloaded saved the layout and stopped listening to the model, which may have dropped
            // connections since; every Loaded lays the procedure out again from the model.
            if (CurrentProcedure != null)
            {
                LayoutProcedure();
            }

            if (selectedObject != null)
            {
                SelectedObject = selectedObject;
            }

            // SaveRequested and RefreshRequested are static on Procedure, so only views that are
            // currently loaded answer them.
            Procedure.SaveRequested += Procedure_SaveRequested;
            Procedure.RefreshRequested += Procedure_RefreshRequested;

            // The toolbox sits in another pane, so its AddStep reaches this view through the
            // window while the view is loaded. Files dropped on a step come to the loaded view too.
            _window = Window.GetWindow(this);
            _window?.CommandBindings.Add(_addStepBinding);
            // DropResourceCommand is static on DesignerItem, so drops on any item reach the view
            // loaded most recently.
            DesignerItem.DropResourceCommand = _dropResourceCommand;
        }

        private void ProcedureFlowView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means model changes made while the view is unloaded leave the canvas
            // alone; Loaded re-subscribes through LayoutProcedure.
            if (_activeProcedure != null)
                _activeProcedure.ConnectionsChanged -= CurrentProcedure_ConnectionsChanged;
            
            SaveDesignerData();

            Procedure.SaveRequested -= Procedure_SaveRequested;
            Procedure.RefreshRequested -= Procedure_RefreshRequested;

            _window?.CommandBindings.Remove(_addStepBinding);
            _window = null;
        }

        private Window _window;
        private readonly CommandBinding _addStepBinding;
        private readonly ICommand _dropResourceCommand;

        #region Zooming

        /// <summary>
        /// Each step moves the slider by its LargeChange; the slider's own Minimum and Maximum
        /// bound the result.
        /// </summary>
        private void Zoom_In(object sender, RoutedEventArgs e)
        {
            zoomSlider.Value += zoomSlider.LargeChange;
        }

        private void Zoom_Out(object sender, RoutedEventArgs e)
        {
            zoomSlider.Value -= zoomSlider.LargeChange;
        }

        #endregion Zooming

        /// <summary>
        /// Central canvas-to-model path, run for every child added to or removed from the designer.
        /// </summary>
        private void MyDesigner_VisualChildrenChanged(object sender, VisualChildrenChangedEventArgs e)
        {
            if (e.ObjectAdded is Connection conn)
            {
                // Unsubscribing before subscribing keeps exactly one handler pair when the same
                // arrow is added again, for instance on every relayout.
                conn.SinkChanged -= Connection_SinkChanged;
                conn.SourceChanged -= Connection_SourceChanged;

                conn.SinkChanged += Connection_SinkChanged;
                conn.SourceChanged += Connection_SourceChanged;

                //If we're loading, don't add a step
                if (_pendingLoad) return;

                var startStep = CurrentProcedure[conn.Source.ParentDesignerItem.ID];
                try
                {
                    // The model connection reuses the arrow's ID, which is how later removals,
                    // re-pointing and saved anchors find each other; the arrow's DataContext
                    // becomes the new StepConnection.
                    var stepConnection = CurrentProcedure.AddConnection(startStep.ID, conn.Sink.ParentDesignerItem.ID, null, conn.ID);
                    conn.DataContext = stepConnection;
                }
                catch (MaxConnectionsReachedException ex)
                {
                    MessageBox.Show(string.Format("You have specified too many connections for this step.\n" +
                        "The maximum for this step is {0}",
                        startStep.MaxConnections), "Max Connections", MessageBoxButton.OK, MessageBoxImage.Warning);

                    // An arrow the model refused is taken off the canvas again, so canvas and
                    // model stay matched.
                    MyDesigner.Children.Remove(conn);
                }

            }

            // During a load or re-point the canvas is cleared or edited by this view itself, so
            // removals must not delete connections or steps from the model.
            if (_pendingLoad) return;

            var objectRemoved = e.ObjectRemoved as Connection;
            if (objectRemoved != null)
            {
                try
                {
                    // The connection belongs to the step at the arrow's source end; a failed
                    // lookup or removal is shown as a message and the arrow stays removed from the
                    // canvas.
                    var step = CurrentProcedure[objectRemoved.Source.ParentDesignerItem.ID];
                    step?.RemoveConnection(objectRemoved.ID);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Unable to remove connection");
                }
            }

            if (e.ObjectRemoved is DesignerItem designerItem)
            {
                // Deleting an item on the canvas deletes its step from the procedure by the same
                // ID.
                CurrentProcedure.RemoveStep(designerItem.ID);
            }
        }

        private void Connection_SourceChanged(object sender, RoutedPropertyChangedEventArgs<Guid> e)
        {
            // _pendingLoad stops the model's Remove notification for the old source from deleting
            // this arrow, and also keeps the removal below from reaching the model.
            _pendingLoad = true;
            try
            {
                var id = ((Connection)sender).ID;

                try
                {
                    CurrentProcedure.ChangeConnectionSource(id, e.NewValue);
                }
                catch (MaxConnectionsReachedException ex)
                {
                    MessageBox.Show("You have specified too many connections for this step.", "Max Connections", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The arrow is removed while _pendingLoad is still set, so
                    // MyDesigner_VisualChildrenChanged leaves the model untouched.
                    MyDesigner.Children.Remove((Connection)sender);
                }
            }
            finally
            {
                _pendingLoad = false;
            }
        }

        private void Connection_SinkChanged(object sender, RoutedPropertyChangedEventArgs<Guid> e)
        {
            // Same guard as for the source end; the model's notifications while the sink moves
            // must not remove the arrow.
            _pendingLoad = true;
            try
            {
                if (sender is Connection conn)
                    CurrentProcedure.ChangeConnectionSink(conn.ID, e.NewValue);
            }
            finally
            {
                _pendingLoad = false;
            }
        }

        public void DeleteSelection()
        {
            MyDesigner.DeleteCurrentSelection();
        }

        public Procedure CurrentProcedure
        {
            get { return (Procedure)GetValue(CurrentProcedureProperty); }
            // Only assignments through this wrapper trigger a relayout while loaded; bindings and
            // SetValue go straight to the dependency property and reach only
            // CurrentProcedure_Changed.
            set
            {
                SetValue(CurrentProcedureProperty, value);
                if (IsLoaded)
                    LayoutProcedure();
            }
        }

        /// <summary>
        /// True while this view rebuilds the canvas or re-points arrows; canvas and model handlers
        /// then skip writing to the other side.
        /// </summary>
        private bool _pendingLoad;
        /// <summary>
        /// The last non-null procedure; it is kept when CurrentProcedure becomes null, so Unloaded
        /// can still save to and detach from it.
        /// </summary>
        private Procedure _activeProcedure;
        public static readonly DependencyProperty CurrentProcedureProperty =
            DependencyProperty.Register("CurrentProcedure", typeof(Procedure), typeof(ProcedureFlowView),
                                          new PropertyMetadata(CurrentProcedure_Changed));

        /// <summary>
        /// A null new value leaves _activeProcedure unchanged, and the new procedure is not laid
        /// out here.
        /// </summary>
        private static void CurrentProcedure_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The replaced procedure no longer drives this view.
            if (e.OldValue is Procedure oldProcedure)
                oldProcedure.ConnectionsChanged -= ((ProcedureFlowView)d).CurrentProcedure_ConnectionsChanged;
            if (e.NewValue != null)
            {
                ((ProcedureFlowView)d)._activeProcedure = (Procedure)e.NewValue;
            }
        }
        #region Error Highlighting

        public static readonly DependencyProperty ErrorListProperty =
            DependencyProperty.Register("ErrorList", typeof(object), typeof(ProcedureFlowView),
                                          new PropertyMetadata(ErrorList_Changed));

        private static void ErrorList_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProcedureFlowView)?.SetErrorList(e.OldValue, e.NewValue);
        }

        public IEnumerable<CalculateError> ErrorList
        {
            get { return GetValue(ErrorListProperty) as IEnumerable<CalculateError>; }
            set { SetValue(ErrorListProperty, value); }
        }

        /// <summary>
        /// Only observable error lists are followed: their changes re-run RefreshSteps, while a
        /// plain list or a new list assigned here is applied only when RefreshSteps or a layout
        /// next runs.
        /// </summary>
        private void SetErrorList(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged)
                (oldValue as INotifyCollectionChanged).CollectionChanged -= ProcedureFlowView_CollectionChanged;

            if (newValue is INotifyCollectionChanged)
                (newValue as INotifyCollectionChanged).CollectionChanged += ProcedureFlowView_CollectionChanged;
        }
        #endregion Error Highlighting

        #region Selected Object

        private void ProcedureFlowView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSteps();
        }

        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(ProcedureFlowView),
                                          new PropertyMetadata(SelectedObject_Changed));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }


        /// <summary>
        /// The element is found by reference equality of DataContext with the new value; when none
        /// matches, as for the procedure itself, the selection is left alone.
        /// </summary>
        private static void SelectedObject_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as ProcedureFlowView;
            if (me == null) return;

            var selectable = me.MyDesigner.Children.OfType<ISelectable>()
                .Where(i => i.DataContext == e.NewValue)
                .FirstOrDefault();

            // Skipping elements that are already selected stops a loop with
            // SelectionService_SelectedObjectsChanged, which sets this property from the
            // selection.
            if (selectable != null && !me.SelectionService.ContainsSelection(selectable))
            {
                me.SelectionService.SelectItem(selectable);
                if (selectable is FrameworkElement)
                    ((FrameworkElement)selectable).BringIntoView();
            }

        }
        #endregion Selected Object

        internal SelectionService SelectionService
        {
            get { return MyDesigner.SelectionService; }
        }

        /// <summary>
        /// Anchors are rebuilt from scratch: every top-level step's ConnectionAnchors is cleared,
        /// then each arrow on the canvas writes "source|sink" anchor names under its connection ID
        /// into its source step, e.g. "Bottom|Top"; LayoutProcedure splits them back on '|'.
        /// </summary>
        public void SaveDesignerData()
        {
            if (_activeProcedure == null)
                return;

            //Zoom
            _activeProcedure.DesignerData.Extra["Zoom"] = MyDesigner.ZoomValue.ToString(CultureInfo.InvariantCulture);

            //Connection Anchors
            foreach (var stepId in _activeProcedure.StepList)
            {
                _activeProcedure.GetStep(stepId).DesignerData.ConnectionAnchors.Clear();
            }

            foreach (var conn in MyDesigner.Children.OfType<Connection>())
            {
                var step = _activeProcedure.GetStep(conn.Source.ParentDesignerItem.ID);
                if (step != null)
                {
                    var data = step.DesignerData;
                    var connectionId = conn.ID;
                    var sinkAnchor = conn.Sink.Name;
                    var sourceAnchor = conn.Source.Name;

                    // A connection ID already stored keeps its first entry; later arrows with the
                    // same ID are ignored.
                    if (!data.ConnectionAnchors.ContainsKey(connectionId))
                        data.ConnectionAnchors.Add(connectionId, sourceAnchor + "|" + sinkAnchor);
                }
            }            
        }


        /// <summary>
        /// Recursively refreshes the Error Highlighting
        /// Because the Source and Target of Arrows are not active data bound
        /// </summary>
        public void RefreshSteps()
        {
            // Only the designer's direct children are visited; setting DataContext to null and
            // back forces bindings in each item's template to evaluate again.
            foreach (var item in this.MyDesigner.Children)
            {
                this.AssignErrors(item);
                if (item is ContentControl ctrl)
                {
                    var context = ctrl.DataContext;
                    ctrl.DataContext = null;
                    ctrl.DataContext = context;
                }
            }
        }
        private void AssignErrors(object item)
        {
            if (!(item is IHasErrors) || ErrorList == null) return;

            var iHasErrors = (IHasErrors)item;
            // OrderBy on the bool puts errors (false) before warnings (true); e.g. one error and
            // two warnings give the error message first and IsOnlyWarnings false.
            var errors = ErrorList.Where(i => i.StepID == iHasErrors.ID)
                                  .OrderBy(i => i.IsWarning)
                                  .ToList();

            // All on an empty list is true, so a step with no entries is marked as warnings-only
            // with an empty message list.
            iHasErrors.IsOnlyWarnings = errors.All(i => i.IsWarning);
            iHasErrors.ErrorList = errors.Select(i => i.ErrorMessage).ToList();
        }

        #region Adding Steps

        public void AddStep(string typeName)
        {
            // The name must resolve through Type.GetType, and the type needs a constructor that
            // accepts the procedure.
            var type = Type.GetType(typeName);
            var stepInstance = (IProcedureStep)Activator.CreateInstance(type, CurrentProcedure);

            CurrentProcedure.AddStep(stepInstance);
            AddElement(stepInstance);
        }

        /// <summary>
        /// Files dropped on a step become its assets, stored as the step view's asset browser does.
        /// </summary>
        private void DropResource(DropResourceEventArgs args)
        {
            // Drops onto an ID that is not found, or onto a step that is not a BaseStep, are
            // ignored.
            if (!(CurrentProcedure?.GetStep(args.ID) is BaseStep step)) return;

            foreach (var file in args.Files)
                step.Assets.Add(Models.Workspace.This.ResourceViewModel.AddResource(file));
        }

        public DesignerItem AddElement(IProcedureStep step)
        {
            // This may create DesignerData on the step and picks a free default position when none
            // is stored.
            var startPoint = GetElementPosition(step);

            Size? designerSize = null;
            // An empty stored size passes null, so the designer sizes the item from its template.
            if (!step.DesignerData.Size.Equals(System.Drawing.Size.Empty))
            {
                var size = step.DesignerData.Size;
                designerSize = new Size(size.Width, size.Height);
            }

            // Steps with no template name fall back to the Confirm template resource.
            var template = System.Windows.Application.Current.Resources[TemplateHelper.GetTemplateForStep(step) ?? "Confirm_Template"] as UIElement;

            var item = MyDesigner.AddElement(step.ID, step, template, startPoint, designerSize);
            // The placed rectangle is recorded, so a move or resize along one axis keeps the other.
            step.DesignerData.Position = FromWindowsPoint(startPoint);
            step.DesignerData.Size = new System.Drawing.Size((int)item.Width, (int)item.Height);

            //Events to save designer data:
            item.MouseDoubleClick += stepElem_MouseDoubleClick;
            // These handlers copy every later move or resize into the step's DesignerData, which
            // SaveDesignerData and paste rely on.
            item.LeftChanged += stepElem_BoundsChanged;
            item.TopChanged += stepElem_BoundsChanged;
            item.WidthChanged += stepElem_BoundsChanged;
            item.HeightChanged += stepElem_BoundsChanged;

            return item;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var dragObject = e.Data.GetData(typeof(DragObject)) as DragObject;
            if (dragObject == null)
                return;

            // The dragged element type is created with the procedure as constructor argument and
            // added to the model before its item exists.
            var procedureStep = (IProcedureStep)Activator.CreateInstance(dragObject.ElementType, CurrentProcedure);
            CurrentProcedure.AddStep(procedureStep);

            // The template resource is loaded only to read its Width and Height for centering the
            // new item on the cursor.
            var control = (FrameworkElement)TemplateHelper.GetResource(TemplateHelper.GetTemplateForStep(procedureStep) ?? "Confirm_Template");
            System.Windows.Point point = e.GetPosition(MyDesigner);

            //Center on mouse
            point.X -= control.Width / 2;
            point.Y -= control.Height / 2;

            //Round to interval
            if (point.X % 5 > 0) point.X -= point.X % 5;
            if (point.Y % 5 > 0) point.Y -= point.Y % 5;

            procedureStep.DesignerData.Position = new System.Drawing.Point((int)point.X, (int)point.Y);

            var designer = AddElement(procedureStep);

            SelectionService.SelectItem(designer);

            e.Handled = true;
        }

        private void stepElem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var step = CurrentProcedure.GetStep(((DesignerItem)sender).ID);
            // Steps that are themselves procedures (groups) open through OpenGroup, other steps
            // through OpenStep, and an unknown ID does nothing.
            if (step is Procedure)
                ProcedureCommands.OpenGroup.Execute(step, null);
            else if (step == null)
                return;
            else
                ProcedureCommands.OpenStep.Execute(step, null);

            MyDesigner.SelectionService.ClearSelection();
        }
        #endregion Adding Steps

        #region Loading

        /// <summary>
        /// A named clipboard format registered once, so copy, paste and its CanExecute agree on
        /// where the step IDs are stored.
        /// </summary>
        private static readonly DataFormat JsonDataFormat = DataFormats.GetDataFormat("wfp_json");
        internal void LayoutProcedure()
        {
            //We're going to mess with the visual tree, so turn off event listening
            _pendingLoad = true;
            // Removing before adding leaves exactly one subscription however often the layout
            // runs.
            CurrentProcedure.ConnectionsChanged -= CurrentProcedure_ConnectionsChanged;
            CurrentProcedure.ConnectionsChanged += CurrentProcedure_ConnectionsChanged;
            try
            {
                // Clearing the canvas raises removal events, which _pendingLoad keeps from
                // deleting steps and connections in the model.
                MyDesigner.Children.Clear();
                MyDesigner.SelectionService.ClearSelection();

                //Load all Steps
                foreach (var step in CurrentProcedure.StepList)
                {
                    var designerItem = this.AddElement(CurrentProcedure.GetStep(step));
                    AssignErrors(designerItem);
                }

                //Load Connections
                foreach (var step in CurrentProcedure.StepList)
                {
                    var procStep = CurrentProcedure.GetStep(step);
                    foreach (StepConnection conn in procStep.ConnectionList)
                    {
                        // Saved anchors are looked up first under the sink step's ID, then under
                        // the connection ID written by SaveDesignerData, else Bottom-to-Top is
                        // used.
                        if (procStep.DesignerData.ConnectionAnchors.ContainsKey(conn.SinkConnection))
                        {
                            var anchorInfo = procStep.DesignerData.ConnectionAnchors[conn.SinkConnection].Split('|');
                            var c = MyDesigner.AddConnection(conn.ConnectionId, 
                                                             step,
                                                             anchorInfo[0] /*Source anchor*/,
                                                             conn.SinkConnection,
                                                             anchorInfo[1] /*Sink anchor*/);

                            c.DataContext = conn;
                        } else if (procStep.DesignerData.ConnectionAnchors.ContainsKey(conn.ConnectionId))
                        {
                            var anchorInfo = procStep.DesignerData.ConnectionAnchors[conn.ConnectionId].Split('|');
                            var c = MyDesigner.AddConnection(conn.ConnectionId,
                                                             step,
                                                             anchorInfo[0] /*Source anchor*/,
                                                             conn.SinkConnection,
                                                             anchorInfo[1] /*Sink anchor*/);

                            c.DataContext = conn;
                        }
                        else
                        {
                            var c = MyDesigner.AddConnection(conn.ConnectionId, step, "Bottom", conn.SinkConnection, "Top");
                            c.DataContext = conn;
                        }
                    }
                }

                if (CurrentProcedure.DesignerData?.Extra?.ContainsKey("Zoom") == true)
                {
                    if (double.TryParse(CurrentProcedure.DesignerData.Extra["Zoom"], NumberStyles.Any, CultureInfo.InvariantCulture, out var zoom))
                    {
                        // Setting the slider raises ValueChanged, which applies the zoom to the
                        // designer and writes the same value back into Extra.
                        zoomSlider.Value = zoom;
                    }
                }
            }
            finally
            {
                _pendingLoad = false;
            }

            // Focus on the designer lets its command bindings, such as zoom and import, receive
            // keyboard commands.
            MyDesigner.Focus();
        }

        private void CurrentProcedure_ConnectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the step whose connection list changed; other senders are ignored.
            var step = sender as IProcedureStep;
            if (step == null) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    {
                        // While an arrow's end is moved the model takes the connection off its old
                        // source step; the arrow itself stays.
                        if (_pendingLoad) break;

                        // Only the first removed item is handled, and its arrow is found by
                        // connection ID.
                        var oldConn = e.OldItems[0] as StepConnection;
                        var elem = MyDesigner.Children.OfType<Connection>().Where(c => c.ID == oldConn?.ConnectionId).FirstOrDefault();
                        if (elem != null)
                            MyDesigner.Children.Remove(elem);
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    // A reset removes every arrow tied to that step on the canvas; additions are
                    // not handled here, so connections added to the model only get arrows from
                    // paste or layout.
                    MyDesigner.RemoveConnections(step.ID);
                    break;
            }
        }

        #endregion Loading

        #region Saving

        private Point GetElementPosition(IProcedureStep step)
        {
            if (step.DesignerData == null)
                step.DesignerData = new DesignerData();

            Point startPoint;

            // System.Drawing.Point is empty at (0,0), so a step stored there is treated as
            // unplaced.
            if (!step.DesignerData.Position.IsEmpty)
            {
                startPoint = FromPoint(step.DesignerData.Position);
            }
            else
            {
                startPoint = new Point(40, 40);
                // Unplaced steps start at (40,40) and move 10 down-right past each item whose
                // top-left matches exactly; with items at (40,40) and (50,50) the step goes to
                // (60,60).
                while (MyDesigner.Children.OfType<DesignerItem>().Any(item => Canvas.GetTop(item) == startPoint.Y && Canvas.GetLeft(item) == startPoint.X))
                {
                    startPoint = new Point(startPoint.X + 10, startPoint.Y + 10);
                }
            }

            return startPoint;
        }
        private static Point FromPoint(System.Drawing.Point point)
        {
            return new Point(point.X, point.Y);
        }

        private static System.Drawing.Point FromWindowsPoint(Point point)
        {
            // Casting truncates toward zero, e.g. (12.7, -3.9) becomes (12, -3).
            return new System.Drawing.Point((int)point.X, (int)point.Y);
        }

        private void stepElem_BoundsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DesignerItem des)) return;
            var item = des.DataContext as IProcedureStep;
            if (item == null) return;

            // Each change updates one axis and keeps the other; Convert.ToInt32 rounds to the
            // nearest even on halves, so 12.5 is stored as 12 and 13.5 as 14.
            if (e.Property == Canvas.LeftProperty)
            {
                item.DesignerData.Position = new System.Drawing.Point(Convert.ToInt32(e.NewValue), item.DesignerData.Position.Y);
            }
            else if (e.Property == Canvas.TopProperty)
            {
                item.DesignerData.Position = new System.Drawing.Point(item.DesignerData.Position.X, Convert.ToInt32(e.NewValue));
            }
            else if (e.Property == WidthProperty)
            {
                item.DesignerData.Size = new System.Drawing.Size(Convert.ToInt32(e.NewValue), item.DesignerData.Size.Height);
            }
            else if (e.Property == HeightProperty)
            {
                item.DesignerData.Size = new System.Drawing.Size(item.DesignerData.Size.Width, Convert.ToInt32(e.NewValue));
            }
        }
        #endregion Saving
    }
}
