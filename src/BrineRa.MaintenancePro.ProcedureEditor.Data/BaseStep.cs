/*
 * Holds the state shared by every procedure step: text fields, time, step number, asset names,
 * designer data and a list of outgoing connections, along with XML round-tripping of that state.
 * Each property notification and each change to the connection or asset collections sets
 * DirtyManager.IsDirty. Connection changes are also forwarded through ConnectionListChanged.
 * Serialize writes a "Step" element with a "Base" child, and Deserialize restores the designer
 * data, text, number, time, connection limit and assets from that child. NextStep follows the
 * first connection of PrimaryConnectionType and resolves its sink through Parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// Subclasses can override Serialize, Deserialize, DisplayName and MaxConnections, and they set
    /// PrimaryConnectionType and MaxConnections through their protected setters.
    /// </summary>
    public abstract class BaseStep : IProcedureStep, IConnectionList, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared as Collection but always holds an ObservableCollection, which is why the
        /// constructor casts it to subscribe to CollectionChanged.
        /// </summary>
        private readonly Collection<StepConnection> _connectionList;
        private string _description;

        private string _note;

        private string _stepNumber;

        private TimeSpan _stepTime;

        private string _tag;
        private string _title;

        /// <summary>
        /// Both connection-type defaults use the same value, so the primary type starts out listed
        /// in ConnectionTypeOrder.
        /// </summary>
        protected BaseStep(IStepCollection parent, Guid id)
        {
            PrimaryConnectionType = "";
            ConnectionTypeOrder = new[] { "" };
            Parent = parent;
            ID = id;
            DesignerData = new DesignerData();

            // The dirty-marking handler is attached before the forwarding handler, so the step is
            // already dirty when ConnectionListChanged subscribers run.
            _connectionList = new ObservableCollection<StepConnection>();
            ((ObservableCollection<StepConnection>)_connectionList).CollectionChanged += Collection_CollectionChanged;
            ((ObservableCollection<StepConnection>)_connectionList).CollectionChanged += _connectionList_CollectionChanged;

            // Asset changes only mark the step dirty; no event is forwarded for them.
            Assets = new ObservableCollection<string>();
            Assets.CollectionChanged += Collection_CollectionChanged;
        }

        private void _connectionList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ConnectionListChanged?.Invoke(this, e);
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DirtyManager.IsDirty = true;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Any notification marks the step dirty, including notifications raised only for the
        /// derived DisplayName.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            DirtyManager.IsDirty = true;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        public event NotifyCollectionChangedEventHandler ConnectionListChanged;

        /// <inheritdoc />
        [Browsable(false)]
        public Guid ID { get; set; }

        /// <summary>
        /// The "D" format gives 32 hex digits in hyphenated groups, without braces.
        /// </summary>
        [Category("Step")]
        [Description("The Unique ID of this step (read only)")]
        public string StepID => ID.ToString("D");

        /// <inheritdoc />
        [Browsable(false)]
        public IStepCollection Parent { get; private set; }

        /// <inheritdoc />
        [Browsable(false)]
        public DesignerData DesignerData { get; set; }

        [Category("Step")]
        [Description("The title to display at the top of the step")]
        public string Title
        {
            get => _title;
            // There is no equality check here, so assigning the same title still notifies and
            // dirties. DisplayName is computed from the step, so it is re-announced for bindings
            // to re-read.
            set
            {
                _title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
            }
        }

        [Category("Step")]
        [Description("A user-defined data store")]
        public string Tag
        {
            get => _tag;
            // As with Title, the setter notifies even when the value is unchanged.
            set
            {
                _tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }

        [Category("Step")]
        [Description("The time remaining for each step (hh:mm:ss)")]
        [Browsable(false)]
        public TimeSpan StepTime
        {
            get => _stepTime;
            set
            {
                if (_stepTime != value)
                {
                    _stepTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepTime)));
                }
            }
        }

        [Browsable(false)]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
                }
            }
        }

        [Browsable(false)]
        public string Note
        {
            get => _note;
            set
            {
                if (_note != value)
                {
                    _note = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Note)));
                }
            }
        }

        [Browsable(false)]
        public string StepNumber
        {
            get => _stepNumber;
            set
            {
                // StepNumberParts splits on dots and parses each segment. For example, "2.10"
                // becomes {2, 10], and null or "" gives null. A non-integer or empty segment, as
                // in "2.", makes int.Parse throw FormatException after _stepNumber has already
                // been assigned.
                if (_stepNumber != value)
                {
                    _stepNumber = value;
                    StepNumberParts = !string.IsNullOrEmpty(value)
                        ? value.Split('.').Select(i => int.Parse(i)).ToArray()
                        : null;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepNumber)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
                }
            }
        }

        /// <summary>
        /// This is recomputed on every read from the current connections and Parent, not cached.
        /// </summary>
        [Browsable(false)]
        public IProcedureStep NextStep => GetNextStep(this);

        [Browsable(false)]
        public int[] StepNumberParts { get; private set; }

        [Browsable(false)]
        public ObservableCollection<string> Assets { get; private set; }

        /// <summary>
        ///     Gets the display name.
        /// </summary>
        /// <value>
        ///     The display name.
        /// </value>
        [Browsable(false)]
        public virtual string DisplayName => StepUtilities.GetDisplayName(this);

        /// <inheritdoc />
        [Browsable(false)]
        public virtual int? MaxConnections { get; protected set; }

        /// <inheritdoc />
        [Browsable(false)]
        public int ConnectionCount => _connectionList.Count;

        /// <inheritdoc />
        [Browsable(false)]
        public string PrimaryConnectionType { get; protected set; }

        /// <inheritdoc />
        [Browsable(false)]
        public IEnumerable<string> ConnectionTypeOrder { get; set; }

        /// <inheritdoc />
        [Browsable(false)]
        public ICollection<StepConnection> ConnectionList => _connectionList;

        /// <inheritdoc />
        public virtual XElement Serialize()
        {
            // The Type attribute is the runtime class name. Null strings and a null MaxConnections
            // produce empty elements, and Deserialize treats an empty MaxConnection as absent.
            // StepTime.ToString() produces a form like "01:30:00", which TimeSpan.TryParse reads
            // back.
            return new XElement("Step",
                new XAttribute("Type", GetType().Name),
                new XElement("Base",
                    new XAttribute("ID", ID),
                    new XElement("StepNumber", StepNumber),
                    DesignerData.Serialize(),
                    new XElement("MaxConnection", MaxConnections),
                    new XElement("Title", Title),
                    new XElement("Tag", Tag),
                    new XElement("StepTime", StepTime.ToString()),
                    new XElement("Description", Description),
                    new XElement("Note", Note),
                    new XElement("Assets", Assets.Select(item => new XElement("Asset", item))),
                    new XElement("Connections",
                        _connectionList.Select(item => new XElement("Connection"
                            , new XAttribute("ID", item.ConnectionId)
                            , new XAttribute("Sink", item.SinkConnection)
                            , new XAttribute("Source", item.SourceConnection)
                            , new XAttribute("Type", item.ConnectionType)))
                    )
                )
            );
        }

        /// <inheritdoc />
        public virtual void Deserialize(XElement element)
        {
            // Debug.Assert only runs in debug builds. In a release build, a missing "Base" fails
            // at the next line with NullReferenceException.
            var baseElem = element.Element("Base");
            Debug.Assert(baseElem != null, "baseElem != null");
            DesignerData = baseElem.Element("DesignerData") != null
                ? DesignerData.Deserialize(baseElem.Element("DesignerData"))
                : new DesignerData();
            var titleElem = baseElem.Element("Title");
            // Title and StepNumber go through their setters, so they notify, mark dirty and, for
            // StepNumber, rebuild StepNumberParts.
            if (titleElem != null) Title = titleElem.Value;

            var stepNumElem = baseElem.Element("StepNumber");
            if (stepNumElem != null) StepNumber = stepNumElem.Value;

            // These are written straight into the backing fields, which bypasses notification and
            // dirty marking.
            DeserializeElement(baseElem.Element("Description"), ref _description);
            DeserializeElement(baseElem.Element("Note"), ref _note);
            DeserializeElement(baseElem.Element("Tag"), ref _tag);

            var maxConnElem = baseElem.Element("MaxConnection");
            // A missing or empty element leaves MaxConnections as it was. Non-integer text makes
            // int.Parse throw.
            if (!string.IsNullOrEmpty(maxConnElem?.Value))
                MaxConnections = int.Parse(maxConnElem.Value);

            var stepTimeElem = baseElem.Element("StepTime");
            // If parsing fails, TryParse sets _stepTime to TimeSpan.Zero. The field is assigned
            // directly, so there is no notification.
            if (stepTimeElem != null) TimeSpan.TryParse(stepTimeElem.Value, out _stepTime);

            var assets = baseElem.Elements("Assets");

            // Assets are appended to the existing collection, not replacing it, and each Add marks
            // the step dirty. Every "Assets" element that has children contributes its "Asset"
            // values.
            foreach (var asset in assets.Where(item => item.HasElements).SelectMany(item => item.Elements("Asset")))
                Assets.Add(asset.Value);
        }

        /// <summary>
        ///     Deserializes the element.
        /// </summary>
        /// <param name="elem">The elem.</param>
        /// <param name="destination">The destination.</param>
        internal static void DeserializeElement(XElement elem, ref string destination)
        {
            // A missing element leaves destination unchanged, while a present but empty element
            // sets it to "".
            if (elem != null)
            {
                destination = elem.Value;
            }
        }

        /// <inheritdoc />
        public void ClearConnectionsToOrder()
        {
            // The snapshot taken by ToArray is needed because removing from the collection while
            // enumerating it would throw. Each Remove raises CollectionChanged, which dirties the
            // step and is forwarded.
            var toRemove = _connectionList.Where(i => !ConnectionTypeOrder.Contains(i.ConnectionType)).ToArray();
            foreach (var c in toRemove) _connectionList.Remove(c);
        }

        /// <summary>The get next step.</summary>
        /// <param name="step">The step.</param>
        /// <returns>
        ///     The <see cref="IProcedureStep" />.
        /// </returns>
        internal static IProcedureStep GetNextStep(IProcedureStep step)
        {
            // Returns null when there are no connections, no connection of the primary type, or no
            // parent. When several primary-type connections exist, only the first is used.
            if (step.ConnectionCount <= 0 || step.ConnectionList == null) return null;

            var nextStep = step.ConnectionList.FirstOrDefault(i => i.ConnectionType == step.PrimaryConnectionType);
            if (nextStep != null && step.Parent != null) return step.Parent.GetStep(nextStep.SinkConnection);
            return null;
        }
    }
}
