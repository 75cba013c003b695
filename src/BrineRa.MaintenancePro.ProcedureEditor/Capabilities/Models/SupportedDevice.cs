using System.Collections.Generic;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Capabilities.Models
{
    /// <summary>
    /// A device from Devices.xml. SupportedCapabilities holds CapabilityType names.
    /// </summary>
    public class SupportedDevice : ViewModelBase
    {
        /// <summary>
        /// The capabilities of the open dialog, shared by every device.
        /// </summary>
        public static IEnumerable<WorkflowCapability> RequiredCapabilities { get; set; }

        public string DeviceName { get; set; }
        public string ImageName { get; set; }
        public string[] SupportedCapabilities { get; set; }

        /// <summary>
        /// True when the device supports every selected capability, as of the last Recalculate.
        /// </summary>
        public bool IsSupported { get; private set; }

        public void Recalculate()
        {
            IsSupported = RequiredCapabilities.Where(c => c.IsSelected).All(c => SupportedCapabilities.Contains(c.Identifier.ToString()));
            RaisePropertyChanged(nameof(IsSupported));
        }
    }
}
