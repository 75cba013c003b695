/*
 * Models a confirmation step that can be shown only part of the time and can require approval
 * before the user continues. Its three settings carry System.ComponentModel attributes for display
 * in a property editor, and each setter raises OnPropertyChanged. Serialize appends the settings
 * as child elements after the base step's data. Deserialize reads them back by element name, so
 * the order of those elements does not matter.
 */
using System;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    [TemplateName("Confirm_Template")]
    public class ConfirmStep : BaseStep
    {
        private bool _isApprovalStep;
        private string _approvalRecipients;
        /// <summary>
        /// The default of 100 means the step is always shown. Deserialize also falls back to 100
        /// when the value is missing or unreadable.
        /// </summary>
        private int _percentShow = 100;

        /// <summary>
        ///     Initiatializes a <see cref="ConfirmStep" /> with a given id.
        /// </summary>
        /// <param name="parent">The <see cref="IStepCollection" /> that contains this step.</param>
        /// <param name="id">The unique id for this step.</param>
        public ConfirmStep(IStepCollection parent, Guid id)
            : base(parent, id)
        {
            // Limits this step to a single connection.
            MaxConnections = 1;
        }

        /// <summary>
        ///     Initiatializes a <see cref="ConfirmStep" /> with a new random id.
        /// </summary>
        /// <param name="parent">The <see cref="IStepCollection" /> that contains this step.</param>
        public ConfirmStep(IStepCollection parent)
            : this(parent, Guid.NewGuid())
        { }

        [System.ComponentModel.Category("Step")]
        [System.ComponentModel.DisplayName("Virtual Supervisor")]
        [System.ComponentModel.Description("The chance (%) that this step will be shown.")]
        public int DisplayPercent
        {
            get
            {
                return _percentShow;
            }
            set
            {
                // Clamps to 0–100, so 150 becomes 100 and -5 becomes 0. The equality check runs
                // after clamping: setting 120 while the value is already 100 raises no
                // notification.
                if (value > 100)
                {
                    value = 100;
                }
                if (value < 0)
                {
                    value = 0;
                }
                if (value == _percentShow)
                {
                    return;
                }
                _percentShow = value;
                OnPropertyChanged("DisplayPercent");
            }
        }
        
        [System.ComponentModel.Category("Approval")]
        [System.ComponentModel.DisplayName("Is Approval")]
        [System.ComponentModel.Description("If enabled, force-stops the user at this point and ensures that they seek approval before continuing.")]
        public bool IsApprovalStep
        {
            get
            {
                return _isApprovalStep;
            }
            set
            {
                // There is no equality check here, so a change notification fires even when the
                // same value is assigned again.
                _isApprovalStep = value;
                OnPropertyChanged("IsApprovalStep");
            }
        }

        [System.ComponentModel.Category("Approval")]
        [System.ComponentModel.DisplayName("Recipients")]
        [System.ComponentModel.Description("A comma separated list of email addresses or phone numbers (SMS-capable) for approval")]
        public string ApprovalRecipients
        {
            get
            {
                return _approvalRecipients;
            }
            set
            {
                _approvalRecipients = value;
                OnPropertyChanged("ApprovalRecipients");
            }
        }
        
        /// <summary>
        ///     Serializes this step into an <see cref="XElement" />.
        /// </summary>
        /// <returns>The <see cref="XElement" /> representing this step.</returns>
        public override XElement Serialize()
        {
            // The base element is built first and these children are added to it. If
            // ApprovalRecipients is null, it is written as an empty element, so it reads back as
            // "" rather than null.
            var elem = base.Serialize();
            elem.Add(new XElement("DisplayPercent", DisplayPercent));
            elem.Add(new XElement("IsApprovalStep", IsApprovalStep));
            elem.Add(new XElement("ApprovalRecipients", ApprovalRecipients));
            return elem;
        }

        /// <summary>
        ///     Deserializes an element into this <see cref="ConfirmStep" />.
        /// </summary>
        /// <param name="element">The element to deserialize.</param>
        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);
            int percentShow;
            // A missing or non-numeric value gives 100. The result is written straight to the
            // field, so it skips the setter's 0–100 clamp and raises no notification; a stored 250
            // stays 250.
            if (!int.TryParse(element.Element("DisplayPercent")?.Value, out percentShow))
            {
                percentShow = 100;
            }
            _percentShow = percentShow;
            bool isApprovalStep;
            // A missing or unparsable element gives false. This assignment goes through the
            // setter, so it raises a notification.
            IsApprovalStep = bool.TryParse(element.Element("IsApprovalStep")?.Value, out isApprovalStep) && isApprovalStep;
            // A missing element gives null, and an empty element gives "".
            ApprovalRecipients = element.Element("ApprovalRecipients")?.Value;
        }
    }
}
