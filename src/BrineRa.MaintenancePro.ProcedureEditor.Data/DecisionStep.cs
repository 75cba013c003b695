using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    [TemplateName("Decision_Template")]
    public class DecisionStep : BaseStep
    {
        private string _yesTitle;
        private string _noTitle;
        private string _otherTitle;

        /// <summary>
        ///     Initiatializes a <see cref="DecisionStep" /> with a given id.
        /// </summary>
        /// <param name="parent">The <see cref="IStepCollection" /> that contains this step.</param>
        /// <param name="id">The unique id for this step.</param>
        public DecisionStep(IStepCollection parent, Guid id) : base(parent, id)
        {
            MaxConnections = null;
            PrimaryConnectionType = "Yes";
            // The parent must be non-null. Title renames happen only when the parent raises
            // ConnectionsLoaded, so Deserialize has to run before that event.
            parent.ConnectionsLoaded += ParentOnConnectionsLoaded;
        }

        /// <summary>
        /// Only the first connection of each stored type is renamed. The third exit is matched on
        /// "None". A null or empty title leaves the type unchanged, e.g. "Yes" stays "Yes".
        /// </summary>
        private void ParentOnConnectionsLoaded(object sender, EventArgs eventArgs)
        {
            // when the connections have been loaded, we'll repair the Yes/No/Other types.
            var yesConnection = ConnectionList.FirstOrDefault(i => i.ConnectionType == "Yes");
            var noConnection = ConnectionList.FirstOrDefault(i => i.ConnectionType == "No");
            var otherConnection = ConnectionList.FirstOrDefault(i => i.ConnectionType == "None");
            if (yesConnection != null && !string.IsNullOrEmpty(_yesTitle))
                yesConnection.ConnectionType = _yesTitle;

            if (noConnection != null && !string.IsNullOrEmpty(_noTitle))
                noConnection.ConnectionType = _noTitle;

            if (otherConnection != null && !string.IsNullOrEmpty(_otherTitle))
                otherConnection.ConnectionType = _otherTitle;
        }

        /// <summary>
        ///     Initiatializes a <see cref="DecisionStep" /> with a new random id.
        /// </summary>
        /// <param name="parent">The <see cref="IStepCollection" /> that contains this step.</param>
        public DecisionStep(IStepCollection parent) : this(parent, Guid.NewGuid())
        { }
        
        /// <summary>
        /// Hidden from the property grid. It is sealed so subclasses cannot change the connection
        /// limit.
        /// </summary>
        [Browsable(false)]
        public sealed override int? MaxConnections { get; protected set; }
        
        /// <summary>
        ///     Deserializes an element into this <see cref="DecisionStep" />.
        /// </summary>
        /// <param name="element">The element to deserialize.</param>
        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);

            // Forced back to null after base.Deserialize, so a loaded decision step keeps no
            // limit.
            MaxConnections = null;

            _yesTitle = element.Element("YesTitle")?.Value;
            _noTitle = element.Element("NoTitle")?.Value;
            bool hasOther;
            // A missing or invalid HasOther parses as false. In that case OtherTitle is ignored
            // and _otherTitle keeps its previous value.
            bool.TryParse(element.Element("HasOther")?.Value, out hasOther);
            if (hasOther)
            {
                _otherTitle = element.Element("OtherTitle")?.Value;
            }
        }
    }
}
