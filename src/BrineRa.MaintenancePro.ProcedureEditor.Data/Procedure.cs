/*
 * Holds a workflow's ordered steps and properties, raises change events for views, and reads and
 * writes the workflow as XML. Steps join through AddStep, which subscribes to each step's
 * ConnectionListChanged and forwards it as ConnectionsChanged; RemoveStep undoes that and first
 * strips the other steps' connections to the removed step. Connections are owned by their source
 * steps, so the connection methods here find the owning step by id and delegate to it. Loading
 * writes the property fields directly instead of going through the setters, then builds every step
 * before adding any connection and raises ConnectionsLoaded once at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// A workflow: its steps in order, the connections they hold, and the workflow's own
    /// properties. Every change marks DirtyManager.IsDirty. Saved as one XML element holding the
    /// properties, the DesignerData and a Steps child, the same Steps shape a GroupStep writes.
    /// </summary>
    public class Procedure : IStepCollection, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Insertion order is the step order; the indexes in the Add and Remove events are
        /// positions in this list.
        /// </summary>
        private readonly List<IProcedureStep> _steps = new List<IProcedureStep>();
        private string _title;
        private string _description;
        private string _author;
        private string _version;
        private DateTime _lastModified;
        private bool _isReport;
        private bool _exportReport;
        private string _reportName;
        /// <summary>
        /// Starts empty, and the Capabilities setter swaps null for an empty array, so
        /// HasCapability and SaveProcedure never meet null.
        /// </summary>
        private CapabilityType[] _capabilities = new CapabilityType[0];

        public Procedure()
        {
            // A fresh id for new workflows; LoadProcedure overwrites it only when the file holds a
            // parsable ID.
            ID = Guid.NewGuid();
            DesignerData = new DesignerData();
        }

        /// <summary>
        /// Static, so one subscription serves every Procedure; RequestSave and RequestRefresh raise
        /// them with a null sender.
        /// </summary>
        public static event EventHandler SaveRequested;
        public static event EventHandler RefreshRequested;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ConnectionsLoaded;

        /// <summary>
        /// Raised with the step whose connection list changed as the sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ConnectionsChanged;

        #region Properties

        [Browsable(false)]
        public virtual Guid ID { get; set; }

        [Browsable(false)]
        public virtual DesignerData DesignerData { get; set; }

        [Category("Workflow")]
        public string Title
        {
            get => _title;
            // Assigning the current value raises nothing and leaves the dirty flag alone; the
            // other property setters follow the same pattern.
            set { if (_title != value) { _title = value; OnPropertyChanged(); } }
        }

        [Category("Workflow")]
        public virtual string Description
        {
            get => _description;
            set { if (_description != value) { _description = value; OnPropertyChanged(); } }
        }

        [Category("Workflow")]
        public virtual string Author
        {
            get => _author;
            set { if (_author != value) { _author = value; OnPropertyChanged(); } }
        }

        [Category("Workflow")]
        public virtual string Version
        {
            get => _version;
            set { if (_version != value) { _version = value; OnPropertyChanged(); } }
        }

        [Category("Workflow")]
        public virtual DateTime LastModified
        {
            get => _lastModified;
            set { if (_lastModified != value) { _lastModified = value; OnPropertyChanged(); } }
        }

        [Category("Workflow")]
        [DisplayName("Form View"), Description("Specifies if this workflow is displayed in Form View")]
        public virtual bool IsReport
        {
            get => _isReport;
            set { if (_isReport != value) { _isReport = value; OnPropertyChanged(); } }
        }

        [Category("Report")]
        [DisplayName("Export Report"), Description("Exports the results of this workflow as a report")]
        public bool ExportReport
        {
            get => _exportReport;
            set { if (_exportReport != value) { _exportReport = value; OnPropertyChanged(); } }
        }

        [Category("Report")]
        [DisplayName("Report Name"), Description("A letter followed by 3 to 10 letters or digits")]
        public string ReportName
        {
            get => _reportName;
            set { if (_reportName != value) { _reportName = value; OnPropertyChanged(); } }
        }

        [Browsable(false)]
        public CapabilityType[] Capabilities
        {
            get => _capabilities;
            // Unlike the other setters this one has no equality check, so even assigning the same
            // array marks the workflow dirty.
            set { _capabilities = value ?? new CapabilityType[0]; OnPropertyChanged(); }
        }

        public bool HasCapability(CapabilityType type)
        {
            return Capabilities.Contains(type);
        }

        #endregion

        #region Steps

        [Browsable(false)]
        public int StepCount => _steps.Count;

        /// <summary>
        /// ToArray takes a snapshot, so callers may add or remove steps while they enumerate the
        /// result.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Guid> StepList => _steps.Select(s => s.ID).ToArray();

        [Browsable(false)]
        public IEnumerable<IProcedureStep> ChildSteps => _steps.ToArray();

        /// <summary>
        /// The children and, depth first, the children of every nested group.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IProcedureStep> AllSteps =>
            _steps.SelectMany(s => new[] { s }.Concat((s as Procedure)?.AllSteps ?? Enumerable.Empty<IProcedureStep>()));

        /// <summary>
        /// Null when no child implements IStartStep; with several, the one earliest in step order
        /// wins.
        /// </summary>
        [Browsable(false)]
        public IStartStep StartStep => _steps.OfType<IStartStep>().FirstOrDefault();

        /// <summary>
        /// Only the steps of this level are searched, not those of nested groups;
        /// ChangeConnectionSink depends on this.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<StepConnection> AllConnections => _steps.SelectMany(s => s.ConnectionList);

        public IProcedureStep this[int index] => _steps[index];

        /// <summary>
        /// Returns null for an unknown id, while the int indexer throws for an index outside the
        /// list.
        /// </summary>
        public IProcedureStep this[Guid id] => GetStep(id);

        public IProcedureStep GetStep(Guid g)
        {
            return _steps.FirstOrDefault(s => s.ID == g);
        }

        public void AddStep(IProcedureStep step)
        {
            // No duplicate check is made; the subscription is what lets ConnectionsChanged forward
            // this step's connection changes.
            _steps.Add(step);
            step.ConnectionListChanged += Step_ConnectionListChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, step, _steps.Count - 1));
        }

        /// <summary>
        /// Removes the step and every connection that the other steps hold to it.
        /// </summary>
        public void RemoveStep(Guid id)
        {
            var index = _steps.FindIndex(s => s.ID == id);
            // An unknown id is ignored and raises no event.
            if (index < 0) return;
            var step = _steps[index];

            // Runs while the step is still in the list; the removed step keeps its own outgoing
            // connections.
            foreach (var other in _steps.Where(s => s != step))
                other.RemoveConnection(step);

            _steps.RemoveAt(index);
            // Without unsubscribing, a removed step would keep raising ConnectionsChanged on this
            // procedure.
            step.ConnectionListChanged -= Step_ConnectionListChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, step, index));
        }

        /// <summary>
        /// Raises a Reset so that views showing the steps read them again, e.g. the step numbers
        /// after validation.
        /// </summary>
        public void ResetCollection()
        {
            // Invokes the event directly rather than through OnCollectionChanged, so a reset does
            // not mark the workflow dirty.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerable<string> FlattenAssets()
        {
            // Covers every nesting level through AllSteps; steps that are not BaseStep add
            // nothing, and duplicates are kept.
            return AllSteps.OfType<BaseStep>().SelectMany(s => s.Assets);
        }

        /// <summary>
        /// Counts ancestors while the parent is itself a step, e.g. a step inside a group placed
        /// directly in the procedure gives 1, because the procedure is not a step; a null step
        /// gives 0.
        /// </summary>
        public static int CalculateDepth(IProcedureStep step)
        {
            var depth = 0;
            for (var parent = step?.Parent as IProcedureStep; parent != null; parent = parent.Parent as IProcedureStep)
                depth++;
            return depth;
        }

        public IEnumerator<IProcedureStep> GetEnumerator()
        {
            // Enumerates a copy, so a foreach over the procedure survives steps being added or
            // removed inside the loop.
            return _steps.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Connections

        public StepConnection AddConnection(IProcedureStep source, IProcedureStep sink, string type)
        {
            // Gives the connection a fresh id and passes the type on unchanged, with no
            // defaulting.
            return source.AddConnection(sink, Guid.NewGuid(), type);
        }

        /// <summary>
        /// A null type takes the source's primary type while no connection has it, else the first
        /// type of its ConnectionTypeOrder not used yet, else "".
        /// </summary>
        public StepConnection AddConnection(Guid sourceId, Guid sinkId, string type, Guid connectionId)
        {
            // An unknown sourceId leaves source null, and the call throws when it is used.
            var source = GetStep(sourceId);
            var sink = GetStep(sinkId);
            // Example: primary type "Pass", order "Pass", "Fail"; with "Pass" already used the new
            // connection gets "Fail", and with both used it gets "".
            if (type == null)
            {
                var used = source.ConnectionList.Select(c => c.ConnectionType).ToList();
                type = !used.Contains(source.PrimaryConnectionType)
                    ? source.PrimaryConnectionType
                    : source.ConnectionTypeOrder?.FirstOrDefault(t => !used.Contains(t)) ?? "";
            }
            return source.AddConnection(sink, connectionId, type);
        }

        /// <summary>
        /// Moves the connection to another source step. Past that step's MaxConnections it throws
        /// MaxConnectionsReachedException and nothing changes.
        /// </summary>
        public void ChangeConnectionSource(Guid connectionId, Guid newSourceId)
        {
            // Throws InvalidOperationException when no step at this level owns the connection.
            var oldSource = _steps.First(s => s.HasConnection(connectionId));
            var newSource = GetStep(newSourceId);
            // Moving a connection to the step that already owns it does nothing.
            if (oldSource == newSource) return;
            // Checked before anything changes, e.g. a target with MaxConnections 1 that already
            // has one connection gives 2 > 1 and throws.
            if (newSource.ConnectionCount + 1 > newSource.MaxConnections)
                throw new MaxConnectionsReachedException();

            // Read before removal so the same object can be handed to the new source, with
            // SourceConnection updated to match its new owner.
            var connection = oldSource.GetConnection(connectionId);
            oldSource.RemoveConnection(connectionId);
            connection.SourceConnection = newSourceId;
            newSource.AddConnection(connection);
        }

        public void ChangeConnectionSink(Guid connectionId, Guid newSinkId)
        {
            var connection = AllConnections.First(c => c.ConnectionId == connectionId);
            connection.SinkConnection = newSinkId;
            // Setting SinkConnection raises no event of its own, so the workflow is marked dirty
            // here.
            DirtyManager.IsDirty = true;
        }

        private void Step_ConnectionListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The step, not the procedure, is passed on as sender, so listeners know whose
            // connections changed.
            ConnectionsChanged?.Invoke(sender, e);
        }

        #endregion

        #region Events

        public static void RequestSave()
        {
            SaveRequested?.Invoke(null, EventArgs.Empty);
        }

        public static void RequestRefresh()
        {
            RefreshRequested?.Invoke(null, EventArgs.Empty);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Listeners run before the dirty flag is set.
            CollectionChanged?.Invoke(this, e);
            DirtyManager.IsDirty = true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            DirtyManager.IsDirty = true;
        }

        #endregion

        #region File format

        public static Procedure LoadProcedure(Stream stream)
        {
            // The root element's name is not checked; only its attributes and children are read.
            var root = XDocument.Load(stream).Root;
            var procedure = new Procedure();

            if (Guid.TryParse(root.Attribute("ID")?.Value, out var id)) procedure.ID = id;
            // Fields are written directly, so loading raises no PropertyChanged; a missing or
            // unparsable value leaves false.
            bool.TryParse(root.Attribute("IsReport")?.Value, out procedure._isReport);
            bool.TryParse(root.Attribute("ExportReport")?.Value, out procedure._exportReport);
            // A missing element leaves null; an element saved from a null value is empty and reads
            // back as "".
            procedure._title = root.Element("Title")?.Value;
            procedure._description = root.Element("Description")?.Value;
            procedure._author = root.Element("Author")?.Value;
            procedure._version = root.Element("Version")?.Value;
            procedure._reportName = root.Element("ReportName")?.Value;
            // Invariant culture with RoundtripKind reads the "o" format SaveProcedure writes and
            // keeps its Kind; on failure the value stays DateTime.MinValue.
            DateTime.TryParse(root.Element("LastModified")?.Value, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out procedure._lastModified);
            // Enum.Parse throws for a name that is not a CapabilityType.
            procedure._capabilities = (root.Element("Capabilities")?.Elements("Capability") ?? Enumerable.Empty<XElement>())
                .Select(c => (CapabilityType)Enum.Parse(typeof(CapabilityType), c.Value))
                .ToArray();
            var designerData = root.Element("DesignerData");
            procedure.DesignerData = designerData != null ? DesignerData.Deserialize(designerData) : new DesignerData();

            // Adding the steps raises CollectionChanged for each, then ConnectionsLoaded.
            LoadProcedureOrGroup(root, procedure);
            return procedure;
        }

        public void SaveProcedure(Stream stream)
        {
            // A null DesignerData adds nothing to the element; capabilities are written as enum
            // names, which LoadProcedure parses back.
            var root = new XElement("Procedure",
                new XAttribute("ID", ID),
                new XAttribute("IsReport", IsReport),
                new XAttribute("ExportReport", ExportReport),
                new XElement("Title", Title),
                new XElement("Description", Description),
                new XElement("Author", Author),
                new XElement("Version", Version),
                new XElement("LastModified", LastModified.ToString("o", CultureInfo.InvariantCulture)),
                new XElement("ReportName", ReportName),
                new XElement("Capabilities", Capabilities.Select(c => new XElement("Capability", c))),
                DesignerData?.Serialize(),
                new XElement("Steps", _steps.Select(s => s.Serialize())));
            new XDocument(root).Save(stream);
        }

        /// <summary>
        /// Reads the Steps/Step children of the element into target: each step is made from its
        /// Type attribute with the ID of Base/@ID and deserialised, then the connections of every
        /// step are read, and then ConnectionsLoaded is raised.
        /// </summary>
        public static void LoadProcedureOrGroup(XElement element, Procedure target)
        {
            // Without a Steps element nothing is added, but ConnectionsLoaded is still raised.
            var stepElements = element.Element("Steps")?.Elements("Step").ToList() ?? new List<XElement>();
            var loaded = new List<KeyValuePair<IProcedureStep, XElement>>();

            foreach (var stepElement in stepElements)
            {
                // The Type attribute holds a name relative to this namespace; with the attribute
                // missing the lookup fails.
                var typeName = typeof(Procedure).Namespace + "." + stepElement.Attribute("Type")?.Value;
                // throwOnError is true, so an unknown type name throws instead of returning null.
                var type = typeof(Procedure).Assembly.GetType(typeName, true);
                // Every step needs a Base element with a parsable ID attribute, else this throws.
                var id = Guid.Parse(stepElement.Element("Base").Attribute("ID").Value);
                // The step type needs a constructor taking the parent and a Guid, as StartStep
                // has, else Activator throws.
                var step = (IProcedureStep)Activator.CreateInstance(type, target, id);
                // The step is read completely before AddStep raises CollectionChanged for it.
                step.Deserialize(stepElement);
                target.AddStep(step);
                loaded.Add(new KeyValuePair<IProcedureStep, XElement>(step, stepElement));
            }

            // Connections are added in a second pass, so every step that a connection names is
            // already in target.
            foreach (var pair in loaded)
            {
                var connections = pair.Value.Element("Base").Element("Connections")?.Elements("Connection")
                                  ?? Enumerable.Empty<XElement>();
                foreach (var c in connections)
                {
                    // ID, Sink and Source are required and parsed as Guids; a missing Type becomes
                    // "".
                    pair.Key.AddConnection(new StepConnection(Guid.Parse(c.Attribute("ID").Value))
                    {
                        SinkConnection = Guid.Parse(c.Attribute("Sink").Value),
                        SourceConnection = Guid.Parse(c.Attribute("Source").Value),
                        ConnectionType = c.Attribute("Type")?.Value ?? ""
                    });
                }
            }

            target.ConnectionsLoaded?.Invoke(target, EventArgs.Empty);
        }

        #endregion
    }
}
