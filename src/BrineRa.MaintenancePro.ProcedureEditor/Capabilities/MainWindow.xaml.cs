/*
 * Lets the user choose which workflow capabilities a procedure uses and shows which devices
 * support that choice. Capability definitions and device descriptions are loaded from XML
 * resources bundled with the application. A capability starts selected when it is marked default
 * or when the procedure passed in already has it. Each change to a capability's IsSelected makes
 * every device recalculate against the shared capability list. Double-clicking a device replaces
 * the selection with exactly that device's capabilities, and the caller reads DialogResult and
 * SelectedCapabilities afterwards.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Capabilities.Models;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using BrineRa.MaintenancePro.ProcedureEditor.Data.Capabilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Capabilities
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private ICommand _deviceSelectCapabilities;
        /// <summary>
        /// Device most recently picked in the devices list. ListBox_SelectionChanged sets it, and
        /// Devices_MouseDoubleClick uses it and then clears it.
        /// </summary>
        private SupportedDevice _lastSelected;

        /// <summary>
        /// CurrentProcedure must be set before SetCapabilities, because the initial selection reads
        /// it. Handlers are attached only after the initial values are set, so building the list
        /// triggers no recalculation. The static RequiredCapabilities receives the same collection
        /// instance that is shown here. One RecalculateDevices call then runs once the devices
        /// exist.
        /// </summary>
        public MainWindow(Procedure curProcedure)
        {
            CurrentProcedure = curProcedure;
            InitializeComponent();
            SetCapabilities();
            SupportedDevice.RequiredCapabilities = Capabilities;
            foreach (var item in Capabilities)
            {
                item.PropertyChanged += item_PropertyChanged;
            }
            SetDevices();
            RecalculateDevices();
            DataContext = this;
        }
        public Procedure CurrentProcedure { get; set; }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach(var item in Capabilities)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Only IsSelected changes matter here; other property changes on a capability leave device
        /// state alone.
        /// </summary>
        void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsSelected")
            {
                RecalculateDevices();
            }
        }

        private void RecalculateDevices()
        {
            foreach(var device in SupportedDevices)
            {
                device.Recalculate();
            }
        }

        /// <summary>
        /// Each Device element needs Name, ImageName and Capabilities children. Capability entries
        /// stay as plain strings and are later compared with CapabilityType names by exact text.
        /// </summary>
        private void SetDevices()
        {
            SupportedDevices = new ObservableCollection<SupportedDevice>();
            var resource = Application.GetResourceStream(new Uri("/Capabilities/Devices.xml", UriKind.Relative));
            foreach(var xDevice in XElement.Load(resource.Stream).Elements("Device"))
            {
                SupportedDevices.Add(new SupportedDevice()
                {
                    DeviceName = xDevice.Element("Name").Value,
                    ImageName = xDevice.Element("ImageName").Value,
                    SupportedCapabilities = (from c in xDevice.Element("Capabilities").Elements("Capability") select c.Value).ToArray(),
                });
            }
        }

        /// <summary>
        /// This is a deferred query, so it is evaluated again against the current selection each
        /// time it is enumerated. Call ToList to keep a snapshot.
        /// </summary>
        public IEnumerable<CapabilityType> SelectedCapabilities
        {
            get
            {
                return (from c in Capabilities
                        where c.IsSelected == true
                        select c.Identifier);
            }
        }

        /// <summary>
        /// Each Identifier text must match a CapabilityType member name, otherwise Enum.Parse
        /// throws and the window cannot be built.
        /// </summary>
        private void SetCapabilities()
        {
            Capabilities = new ObservableCollection<WorkflowCapability>();
            var resource = Application.GetResourceStream(new Uri("/Capabilities/CapabilityDefinitions.xml", UriKind.Relative));
            foreach (var xCap in XElement.Load(resource.Stream).Elements("Capability"))
            {
                // Only the presence of the IsDefault attribute counts; its value is never read, so
                // IsDefault="false" still marks the capability as default.
                bool isDefault = xCap.Attribute("IsDefault") != null;
                var identifierEnum = (CapabilityType)Enum.Parse(typeof(CapabilityType), xCap.Element("Identifier").Value);

                // A default capability always starts selected. A non-default one starts selected
                // only when a procedure was given and HasCapability returns true for it. For
                // example, with CurrentProcedure null every non-default capability starts
                // unselected.
                Capabilities.Add(new WorkflowCapability()
                {
                    Identifier = identifierEnum,
                    Name = xCap.Element("DisplayName").Value,
                    Description = xCap.Element("Description").Value,
                    IsSelected = isDefault || (!isDefault && CurrentProcedure != null && CurrentProcedure.HasCapability(identifierEnum)),
                    IsDefault = isDefault
                });
            }
        }

        public static readonly DependencyProperty SupportedDevicesProperty = DependencyProperty.Register("SupportedDevices", typeof(ObservableCollection<SupportedDevice>), typeof(MainWindow));

        public ObservableCollection<SupportedDevice> SupportedDevices
        {
            get { return (ObservableCollection<SupportedDevice>)GetValue(SupportedDevicesProperty); }
            set { SetValue(SupportedDevicesProperty, value); }
        }

        public static readonly DependencyProperty CapabilitiesProperty = DependencyProperty.Register("Capabilities", typeof(ObservableCollection<WorkflowCapability>), typeof(MainWindow), new PropertyMetadata(null));

        public ObservableCollection<WorkflowCapability> Capabilities
        {
            get { return (ObservableCollection<WorkflowCapability>)GetValue(CapabilitiesProperty); }
            set { SetValue(CapabilitiesProperty, value); }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// instance. Its handler, OnSelectCapabilities, has no effect.
        /// </summary>
        public ICommand DeviceSelectCapabilities
        {
            get
            {
                if (_deviceSelectCapabilities == null)
                {
                    _deviceSelectCapabilities = new RelayCommand(OnSelectCapabilities);
                }
                return _deviceSelectCapabilities;
            }
        }

        private void OnSelectCapabilities(Object parameter)
        {
            //do nothing specific
        }

        /// <summary>
        /// Replaces the whole selection, default capabilities included. Each capability becomes
        /// selected exactly when the device's list contains its identifier name. A device listing a
        /// single name therefore leaves only that capability selected. Clearing _lastSelected means
        /// a later double-click with no new pick does nothing.
        /// </summary>
        private void Devices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var target = _lastSelected;
            if (target != null)
            {
                foreach (var cap in Capabilities)
                {
                    cap.IsSelected = target.SupportedCapabilities.Contains(cap.Identifier.ToString());
                }
            }
            _lastSelected = null;
        }

        /// <summary>
        /// Stores the picked device, then clears SelectedItem so the same device can be picked
        /// again. Clearing it raises SelectionChanged once more with a null item, and the null
        /// check ignores that second event.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedItem != null)
            {
                _lastSelected = (sender as ListBox).SelectedItem as SupportedDevice;
                (sender as ListBox).SelectedItem = null;
            }
        }
    }
}
