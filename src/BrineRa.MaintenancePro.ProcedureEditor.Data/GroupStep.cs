/*
 * Models a group: a nested procedure that sits as a single step in its parent's flow. Its exits
 * are the ConnectionType values of the terminate-group steps among its children. The group's own
 * typed connections live in an observable list whose changes mark the document dirty and are
 * re-raised as ConnectionListChanged. A group is either created new with a start step, imported
 * from CSV as a linear chain, or saved to and loaded from a Step XML element with nested Steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Specialized;

using LumenWorks.Framework.IO.Csv;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data {
   
    [TemplateName("Group_Template")]
    public class GroupStep : Procedure, IProcedureStep, IConnectionList {
        private readonly Collection<StepConnection> _connectionList;
        public event NotifyCollectionChangedEventHandler ConnectionListChanged;
        /// <summary>
        /// Only this constructor adds a StartStep; the two-argument one creates the group with no
        /// children.
        /// </summary>
        public GroupStep(IStepCollection parent) : this(parent, Guid.NewGuid()) {
            AddStep(new StartStep(this));
        }
        #region Interface IProceduresStep

        #region Category:Group

        [Category("Group"), Description("The connection type that defines the 'primary' path")]
        public string PrimaryConnectionType { get; set; } = "";

        #endregion

        public GroupStep(IStepCollection parent, Guid id) {
            Parent = parent;
            ID = id;
            DesignerData = new DesignerData();
            Title = "My Group";
            _connectionList = new ObservableCollection<StepConnection>();
            ((ObservableCollection<StepConnection>)_connectionList).CollectionChanged += _connectionList_CollectionChanged;
        }
        /// <summary>
        /// Any change to the group's connection list marks the document dirty before the same event
        /// args are forwarded to ConnectionListChanged subscribers.
        /// </summary>
        private void _connectionList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            DirtyManager.IsDirty = true;
            ConnectionListChanged?.Invoke(this, e);
        }

        #region Category:Step
        /// <summary>
        /// Hides the base Title so that a rename also notifies DisplayName bindings.
        /// </summary>
        [Category("Step")]
        public new string Title {
            get { return base.Title; }
            set {
                if (base.Title == value) return;
                base.Title = value;
                OnPropertyChanged("DisplayName");
            }
        }
 
        /// <summary>
        /// Overridden only to attach property-grid attributes; it shows under Workflow as Form View
        /// and stores nothing itself.
        /// </summary>
        [Category("Workflow")]
        [DisplayName("Form View"), Description("Specifies if this workflow is displayed in Form View"), Browsable(true)]
        public override bool IsReport {
            get {
                return base.IsReport;
            }
            set {
                base.IsReport = value;
            }
        }

        private bool _loopMode;
        [Category("Step")]
        public bool LoopMode {
            get { return _loopMode; }
            set {
                if (value == _loopMode) return;
                _loopMode = value;
                OnPropertyChanged("LoopMode");
            }
        }
        #endregion

        [Browsable(false)] public override Guid ID { get; set; }
        [Browsable(false)] public IStepCollection Parent { get; private set; }
        /// <summary>
        /// Counts the terminate-group children each time it is read, so a group with two
        /// terminate-group steps reports 2; the value is never null.
        /// </summary>
        [Category("Group")] public int? MaxConnections { get => ConnectionTypeOrder.Count(); }

        // The step number should be used for sorting not step index
        private string _stepNumber;
        [Browsable(false)]
        public string StepNumber {
            get { return _stepNumber; }
            set {
                if (_stepNumber != value) {
                    _stepNumber = value;
                    // Each dot-separated part is parsed as an integer, so "3.10" gives [3, 10] and
                    // its parts compare as numbers rather than text. A non-numeric part makes
                    // int.Parse throw FormatException, and null or empty gives null parts.
                    StepNumberParts = !string.IsNullOrEmpty(value) ? value.Split('.').Select(i => int.Parse(i)).ToArray() : null;
                    OnPropertyChanged("StepNumber");
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        [Browsable(false)]
        public IProcedureStep NextStep {
            get { return BaseStep.GetNextStep(this); }
        }

        [Browsable(false)]
        public int[] StepNumberParts { get; private set; }
        [Browsable(false)] public override DesignerData DesignerData { get; set; }
        [Browsable(false)]
        public string DisplayName {
            get { return StepUtilities.GetDisplayName(this, "Group"); }
        }
        [Browsable(false)]
        public IEnumerable<string> ConnectionTypeOrder {
            get {
                // Get the terminate group steps
                return from i in StepList
                           let terminateGroupStep = GetStep(i) as ITerminateGroupStep
                           where terminateGroupStep != null
                           select terminateGroupStep.ConnectionType;
            }
            // The exits follow the terminate-group children, so there is nothing to store.
            set { }
        }
        [Browsable(false)]
        public ICollection<StepConnection> ConnectionList {
            get {
                return _connectionList;
            }
        }
        [Browsable(false)] public int ConnectionCount { get { return _connectionList.Count; } }
        [Browsable(false)] public string Note { get; set; }
        [Browsable(false)] public override string Version { get; set; }
        [Browsable(false)] public override string Author { get; set; }
        [Browsable(false)] public override DateTime LastModified { get; set; }
        [Browsable(false)] public override string Description { get; set; }

        #endregion

        /// <summary>
        /// Builds a group from a headerless CSV stream, one step per non-empty row. Column 0 is the
        /// title, 1 the description, 2 the note and 3 an optional InputType name. The rows follow
        /// the StartStep added by the constructor, a TerminateGroupStep is appended, and all steps
        /// are then chained in order.
        /// </summary>
        public static GroupStep GroupStepFromCSV(Procedure parent, Stream streamToLoad) {
            GroupStep group = new GroupStep(parent);

            StreamReader sr = new StreamReader(streamToLoad);
            // There is no header row, so the first line is a step; short rows are padded with
            // empty strings rather than throwing.
            CsvReader reader = new CsvReader(sr, false) { MissingFieldAction = MissingFieldAction.ReplaceByEmpty };

            foreach (var item in from i in reader where i.Length > 0 select i) {
                BaseStep newStep = CreateStepFromCSV(item, group);

                // Process the step

                newStep.Title = item[0];

                if (item.Length > 1) {
                    newStep.Description = item[1];
                }
                if (item.Length > 2) {
                    newStep.Note = item[2];
                }

                group.AddStep(newStep);
            }

            // Add the terminate group to end
            TerminateGroupStep terminateGroup = new TerminateGroupStep(group);
            group.AddStep(terminateGroup);

            // Connect them all up
            for (int i = 0; i < group.StepCount - 1; i++) {
                // Links each step to the next with an empty connection type. Three CSV rows give
                // start, row1, row2, row3 and terminate in a chain: five steps and four
                // connections.
                group.AddConnection(group[i], group[i + 1], "");
            }


            // Auto Align them

            // Set a default location for the start
            int cY = 0;
            int cX = 0;

            // The start step sits at (0, 0) and every later step at X 40, each 100 below the last,
            // so the second and third steps land at (40, 100) and (40, 200).
            foreach (var item in group) {
                item.DesignerData.Position = new Point(cX, cY);

                // Adjust for next step
                cY += 100;

                // Only adjust X once
                if (cX == 0) {
                    cX = 40;
                }
            }

            return group;
        }

        /// <summary>
        /// Rows with three or fewer fields, or whose fourth field is not an InputType name (empty
        /// included), become ConfirmSteps; otherwise the row becomes an InputStep of that type.
        /// Enum.TryParse here is case-sensitive.
        /// </summary>
        private static BaseStep CreateStepFromCSV(IReadOnlyList<string> item, IStepCollection group) {
            if (item.Count <= 3) return new ConfirmStep(group);

            if (Enum.TryParse(item[3], out InputType inputType)) {
                return new InputStep(group) { InputType = inputType };
            }
            return new ConfirmStep(group);
        }

        /// <summary>
        /// Child steps go into a Steps element in StepList order, after a Base element holding ID,
        /// numbering, title, primary type, designer data and this group's connections. Deserialize
        /// below reads neither ID nor the Connections element back.
        /// </summary>
        public XElement Serialize() {
            // Serialize the steps
            XElement child = new XElement("Steps", StepList.Select(item => GetStep(item).Serialize()));

            return new XElement("Step",
                    new XAttribute("Type", GetType().Name),

                    new XAttribute("IsReport", IsReport),
                    new XAttribute("LoopMode", LoopMode), 
                    new XElement("Base",
                        new XAttribute("ID", ID), 
                        new XElement("StepNumber", StepNumber), 
                        new XElement("Title", Title),
                        new XElement("PrimaryConnectionType", PrimaryConnectionType), 
                        DesignerData.Serialize(),
                        new XElement("Connections",
                            from item in _connectionList
                            select new XElement("Connection",
                                    new XAttribute("ID", item.ConnectionId),
                                    new XAttribute("Sink", item.SinkConnection),
                                    new XAttribute("Source", item.SourceConnection),
                                    new XAttribute("Type", item.ConnectionType)))
                    ),
                    child
            );
        }

        /// <summary>
        /// Applies what the element holds over the current state: a missing Base, IsReport or
        /// LoopMode leaves that part as it is.
        /// </summary>
        public void Deserialize(XElement element) {
            // Read base
            XElement baseElement = element.Element("Base");
            if (baseElement != null) {
                DesignerData = Data.DesignerData.Deserialize(baseElement.Element("DesignerData"));

                string title = Title;
                BaseStep.DeserializeElement(baseElement.Element("Title"), ref title);
                // Goes through the hiding setter above, so a changed title also notifies
                // DisplayName.
                Title = title;
                if (baseElement.Element("PrimaryConnectionType") != null) {
                    PrimaryConnectionType = baseElement.Element("PrimaryConnectionType")?.Value ?? "";
                }

                XElement stepNumberElement = baseElement.Element("StepNumber");
                // Set through the property so that StepNumberParts is rebuilt.
                if (stepNumberElement != null) StepNumber = stepNumberElement.Value;
            }
            if (element.Attribute("IsReport") != null) {
                bool isReport;
                // A value that fails to parse leaves isReport false, so a malformed attribute turns
                // the setting off.
                bool.TryParse(element.Attribute("IsReport").Value, out isReport);
                IsReport = isReport;
            }
            if (element.Attribute("LoopMode") != null) {
                bool loopMode;
                // Parsed like IsReport above, so a malformed value turns loop mode off.
                bool.TryParse(element.Attribute("LoopMode").Value, out loopMode);
                LoopMode = loopMode;
            }

            LoadProcedureOrGroup(element, this);

            // Must run after LoadProcedureOrGroup, because it inspects ChildSteps.
            ExtractLegacyBPQuantity();
        }

        /// <summary>
        /// Converts an older card layout marked by a ConfirmStep with the fixed title below: it
        /// switches on loop mode and links the first barcode input to the first numeric input. It
        /// runs on every load and leaves the marker step in place, so repeating it sets the same
        /// values again.
        /// </summary>
        private void ExtractLegacyBPQuantity() {
            // Detect legacy BPQ/Loop steps

            if (ChildSteps.OfType<ConfirmStep>().Any(i => i.Title == "a4F1tU7")) {
                // Legacy card
                LoopMode = true;

                // If there is a numeric step then set that up to be the quantity step
                var barcodeStep = ChildSteps.OfType<InputStep>().FirstOrDefault(i => i.InputType == InputType.Barcode);
                if (barcodeStep != null) {
                    if (barcodeStep.Parameter is BarcodeParameter barcodeConstraint) {

                        var numberStep = ChildSteps.OfType<InputStep>().FirstOrDefault(i => i.InputType == InputType.Numeric);
                        if (numberStep != null) {
                            // Only the first barcode step and the first numeric step are paired;
                            // with no numeric step, the barcode stays unlinked.
                            barcodeConstraint.LinkedStep = numberStep.StepID;

                            if (numberStep.Parameter is RangeParameter) {
                                (numberStep.Parameter as RangeParameter).QuantityButtons = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every direct child a new Guid, recursing into nested groups, then remaps every
        /// child's connections through the old-to-new table. Each connection's source and sink must
        /// be direct children, or the lookup throws KeyNotFoundException, and duplicate child IDs
        /// make Dictionary.Add throw. The group's own ID and ConnectionList are left unchanged.
        /// </summary>
        internal void ReissueStepIDs() {
            Dictionary<Guid, Guid> mapping = new Dictionary<Guid, Guid>();

            // Reissue step IDs
            foreach (var item in this) {
                mapping.Add(item.ID, Guid.NewGuid());
                item.ID = mapping[item.ID];

                // A nested group remaps its own children through its own table before this loop
                // moves on.
                if (item is GroupStep) {
                    // Recursive
                    (item as GroupStep).ReissueStepIDs();
                }
            }

            // Reissus connection IDs
            foreach (var item in this.SelectMany(item => item.ConnectionList)) {
                // A connection from old A to old B becomes one from new A to new B with a fresh
                // ConnectionId.
                item.ConnectionId = Guid.NewGuid();
                item.SourceConnection = mapping[item.SourceConnection];
                item.SinkConnection = mapping[item.SinkConnection];
            }
        }

        /// <summary>
        /// After the base handling, removing a terminate-group step also removes this group's
        /// connections of that step's type, since that exit no longer exists; other actions need no
        /// extra work.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            base.OnCollectionChanged(e);

            switch (e.Action) {
                case NotifyCollectionChangedAction.Remove:
                    // Removing the terminate group step should cleanup the connections that are left
                    foreach (var item in e.OldItems.OfType<ITerminateGroupStep>()) {
                        // Matches are copied to an array first, so the removals do not run while
                        // the connection list is being enumerated.
                        var connections = _connectionList.Where(c => c.ConnectionType == item.ConnectionType).ToArray();
                        foreach (var connection in connections) {
                            ConnectionExtensions.RemoveConnection(this, connection.ConnectionId);
                        }
                    }
                    break;
            }
        }
    }
}
