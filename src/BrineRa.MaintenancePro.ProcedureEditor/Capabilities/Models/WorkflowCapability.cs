/*
 * Holds one capability row for the capabilities dialog. SupportedDevice.Recalculate reads every
 * selected row and matches its Identifier, by name, against a device's SupportedCapabilities.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;

namespace BrineRa.MaintenancePro.ProcedureEditor.Capabilities.Models
{
    /// <summary>
    /// A capability from CapabilityDefinitions.xml, with its check box state.
    /// </summary>
    public class WorkflowCapability : ViewModelBase
    {
        private bool _isSelected;

        public CapabilityType Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raises a notification only on a real change, so setting the same value triggers
                // no binding update.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
