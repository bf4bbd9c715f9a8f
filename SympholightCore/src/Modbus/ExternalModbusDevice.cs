/*
 * Wraps a managed device whose system device carries Modbus bus interfaces. It builds a serial
 * Modbus device from the configured IDs and registers it with the Modbus manager. Setting
 * DeviceConfigId removes any current Modbus device and builds a new one when both the config ID
 * and Id are non-empty. BusId, IsActive and the value-processing settings are stored here and
 * pushed onto whichever device is current. Frames the device wants to send go out on port 0 of the
 * live serial interface, and frames received on that port go back to the device. Dispose unhooks
 * the handlers and removes the device from the manager.
 */
using System;
using System.Linq;
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Modbus;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using ValueChangedEventArgs = Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string>;

namespace SympholightCore.Modbus
{
    public class ExternalModbusDevice : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Port index used both when sending frames and when filtering received data, so frames on
        /// any other port never reach the Modbus device.
        /// </summary>
        private const int SymplSerialRs485PortNo = 0;

        public readonly ModbusProtocolType ProtocolType;

        private readonly IModbusManager _modbusManager;
        private readonly IManagedDevice _managedDevice;

        public readonly Guid Id;
        private Guid _deviceConfigId;
        private byte _busId;
        private ISerialInterface _liveSerialInterface;

        private bool _isActive;
        
        /// <summary>
        /// Kept here so it can be applied again to each newly created Modbus device, together with
        /// the wait time below.
        /// </summary>
        private bool _canDoValueProcessing = true;
        /// <summary>
        /// Starts at 0 and becomes 5000 once SetLiveSerialInterface runs while a serial Modbus
        /// device is assigned; later devices then receive 5000 too.
        /// </summary>
        private long _canDoValueProcessingWaitTimeInMs;

        private string _displayName;

        #endregion

        #region Constructors

        public ExternalModbusDevice(bool canDoValueProcessing, [NotNull] IManagedDevice managedDevice, [NotNull] IModbusManager modbusManager)
        {
            _modbusManager = modbusManager ?? throw new ArgumentNullException("modbusManager");
            _managedDevice = managedDevice ?? throw new ArgumentNullException("managedDevice");

            // Checked before any interface lookup, because both lookups below go through
            // SystemDevice.
            if (_managedDevice.SystemDevice == null)
            {
                throw new NullReferenceException("SystemDevice");
            }

            // Cleared before the property setters below run, so the first UpdateModbusDevice finds
            // no old device, and the factory gets Guid.Empty as the serial bus ID.
            ModbusDevice = null;
            _liveSerialInterface = null;
            _deviceConfigId = Guid.Empty;
            _canDoValueProcessing = canDoValueProcessing;
            ProtocolType = ModbusProtocolType.SymlRs485;
            DisplayName = _managedDevice.DisplayName;
            // Removed again in Dispose.
            _managedDevice.DisplayNameChanged += HandleManagedDeviceDisplayNameChanged;

            // get the current com port and baud rate settings
            var busGenericInterface = _managedDevice.SystemDevice.FindSoleInterface(ModbusBusGenericInterface.Type);
            if (busGenericInterface == null)
            {
                throw new ArgumentException("Type ModbusBusGenericInterface is not part of SystemDevice.");
            }

            var busSerialInterface = _managedDevice.SystemDevice.FindSoleInterface(ModbusBusSerialInterface.Type);
            if (busSerialInterface == null)
            {
                throw new ArgumentException("Type ModbusBusSerialInterface is not part of SystemDevice.");
            }

            // Must be set before DeviceConfigId, because UpdateModbusDevice creates nothing while
            // Id is Guid.Empty.
            Id = _managedDevice.SystemDeviceID;
            // Set before DeviceConfigId so the factory receives the configured bus ID;
            // ModbusDevice is still null here, so the setter only stores the value.
            BusId = busSerialInterface.GetAttributeValue(ModbusBusSerialInterface.AttributeBusId);
            // Setting a non-empty config ID here creates and registers the Modbus device through
            // UpdateModbusDevice.
            DeviceConfigId = busGenericInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeConfigId);
            // Runs after creation, so the setter switches the new device on as well; during
            // creation _isActive was still false.
            IsActive = busGenericInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeActive);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the old device has been set inactive but before its send handler is removed
        /// and it is deleted, so listeners still see it in ModbusDevice.
        /// </summary>
        public event EventHandler BeforeUnassignModbusDevice;
        /// <summary>
        /// Raised after the new device is registered and hooked up, but before value processing,
        /// active state and refresh times are applied to it.
        /// </summary>
        public event EventHandler AfterAssignModbusDevice;

        #endregion

        #region Properties

        /// <summary>
        /// Null until AddModbusDevice succeeds, and null again after a failed add, a Guid.Empty
        /// config ID or Dispose.
        /// </summary>
        public IModbusDevice ModbusDevice { get; private set; }

        public Guid DeviceConfigId
        {
            get => _deviceConfigId;
            set
            {
                // An equal value neither rebuilds the device nor raises PropertyChanged.
                if (_deviceConfigId == value)
                {
                    return;
                }

                _deviceConfigId = value;

                UpdateModbusDevice(value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the other settable properties, this one raises no PropertyChanged.
        /// </summary>
        public byte BusId
        {
            get => _busId;
            set
            {
                if (value == _busId)
                {
                    return;
                }

                _busId = value;

                if (ProtocolType == ModbusProtocolType.SymlRs485)
                {
                    if (ModbusDevice is ISerialModbusDevice m)
                    {
                        m.BusId = _busId;

                        // If the device is currently active, stop and restart it to force the new bus ID to take effect
                        if (IsActive)
                        {
                            // Both assignments go through the IsActive setter, so the device is
                            // written false and then true with the new bus ID already set.
                            IsActive = false;
                            IsActive = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No equality check: every assignment is forwarded. With no device, the value is only
        /// stored and applied when UpdateModbusDevice creates one.
        /// </summary>
        public bool IsActive 
        { 
            get => _isActive; 
            set
            {
                _isActive = value;
                if(ModbusDevice != null) ModbusDevice.IsActive = value;
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // An unchanged name raises no PropertyChanged.
                if (_displayName == value)
                {
                    return;
                }

                _displayName = value;

                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Parses the values-setup string of the generic bus interface and copies each entry's read
        /// refresh interval onto the Modbus value with the same identifier. Entries without a
        /// matching value are skipped. It does nothing when there is no Modbus device, no system
        /// device, no interface or an empty string.
        /// </summary>
        public void UpdateRefreshTime() 
        {
            var managedDevice = _managedDevice;
            var systemDevice = managedDevice.SystemDevice;

            if(ModbusDevice != null && systemDevice != null)
            {
                var modbusBusInterface = systemDevice.FindSoleInterface(ModbusBusGenericInterface.Type);
                if(modbusBusInterface != null)
                {
                    var values = modbusBusInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeValuesSetup);
                    if(!string.IsNullOrEmpty(values))
                    {
                        var collection = new ModbusDeviceValueSetupList(values);
                        foreach (ModbusDeviceValueSetup value in collection)
                        {
                            IModbusValue modbusValue = ModbusDevice.ModbusValues.GetValueByIdentifier(value.Identifier);
                            if (modbusValue != null)
                            {
                                modbusValue.RefreshTimeInSeconds = value.ReadRefreshInterval;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// The display-name handler is unhooked first. SetLiveSerialInterface(null) then detaches
        /// DataReceived and clears the live device's serial interface, before the Modbus device is
        /// removed from the manager.
        /// </summary>
        public void Dispose()
        {
            _managedDevice.DisplayNameChanged -= HandleManagedDeviceDisplayNameChanged;

            SetLiveSerialInterface(null);

            if (ModbusDevice != null)
            {
                _modbusManager.ModbusDevices.DeleteModbusDevice(ModbusDevice.Id);
                ModbusDevice = null;
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private

        /// <summary>
        /// Always removes the current device first, then builds a new one only when both IDs are
        /// non-empty. So Guid.Empty as the config ID simply leaves the wrapper without a device.
        /// </summary>
        private void UpdateModbusDevice(Guid deviceConfigId)
        {
            IModbusDevice modbusDevice;

            // Unassign Modbus device as it stands
            if (ModbusDevice != null)
            {
                // Deactivated before listeners are told and before removal, so it does no more
                // work while being torn down.
                ModbusDevice.IsActive = false;
                BeforeUnassignModbusDevice?.Invoke(this, EventArgs.Empty);

                if (ModbusDevice is ISerialModbusDevice serialModbusDevice)
                {
                    serialModbusDevice.SendDataFrameToDevice -= HandleSerialModbusDeviceSendDataFrameToDevice;
                }

                // Remove device from Modbus device manager...
                _modbusManager.ModbusDevices.DeleteModbusDevice(ModbusDevice.Id);

                // ...and actually delete it
                ModbusDevice = null;
            }

            // With Guid.Empty as the config ID this method only unassigns.
            if (deviceConfigId != Guid.Empty && Id != Guid.Empty)
            {
                // Assign new Modbus device
                modbusDevice = _modbusManager.Factory.CreateSerialModbusDevice(Id, deviceConfigId, _managedDevice != null ? _managedDevice.DisplayName : "<invalid>", BusId, _liveSerialInterface?.Device?.ID ?? Guid.Empty);
                // On failure ModbusDevice stays null, no send handler is attached and
                // AfterAssignModbusDevice is not raised.
                if (_modbusManager.ModbusDevices.AddModbusDevice(modbusDevice) == false)
                {
                    // could not create the Modbus device...give up
                    return;
                }

                // ...if everything worked out, assign it
                ModbusDevice = modbusDevice;

                if (ModbusDevice is ISerialModbusDevice serialModbusDevice)
                {
                    serialModbusDevice.SendDataFrameToDevice += HandleSerialModbusDeviceSendDataFrameToDevice;
                }

                AfterAssignModbusDevice?.Invoke(this, EventArgs.Empty);

                if (ModbusDevice != null)
                {
                    // Reapplies the stored settings to the new device; UpdateRefreshTime needs
                    // ModbusDevice already assigned, so it comes last.
                    ModbusDevice.SetCanDoValueProcessing(_canDoValueProcessing, _canDoValueProcessingWaitTimeInMs);
                    ModbusDevice.IsActive = IsActive;
                    UpdateRefreshTime();
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Renames the Modbus device too, so its name follows the managed device.
        /// </summary>
        private void HandleManagedDeviceDisplayNameChanged(object sender, ValueChangedEventArgs e)
        {
            if (ModbusDevice != null)
            {
                ModbusDevice.Name = e.NewValue;
            }

            // Goes through the DisplayName setter, which raises PropertyChanged only if the name
            // changed.
            DisplayName = e.NewValue;
        }

        private void HandleSerialModbusDeviceSendDataFrameToDevice(object sender, DataFameEventArgs e)
        {
            // Frames are dropped while no live serial interface is set.
            if (_liveSerialInterface != null)
            {
                // Always sends on port 0, the same port the receive handler listens on.
                _liveSerialInterface.SendData(SymplSerialRs485PortNo, e.DataFrameBytes, 20u, 256u, 0u);
            }
        }

        /// <summary>
        /// Frames are ignored when the current device isn't a serial Modbus device or when they
        /// arrive on another port.
        /// </summary>
        private void HandleLiveSerialInterfaceDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // if the Modbus device supports receiving data from a serial port...
            if (ModbusDevice is ISerialModbusDevice serialModbusDevice)
            {
                // ...give it the received data frame
                if (e.Port == SymplSerialRs485PortNo)
                {
                    serialModbusDevice.ReceiveDataFrameFromDevice(e.Buffer);
                }
            }
        }

        #endregion

        #region Wrapper Methods

        #region Live/Modbus Device Wrapper

        /// <remarks>
        /// SympholightCore builds on an SoB core, where live devices don't need to work with Modbus stuff.
        /// This wrapper encapsulates Modbus stuff.
        /// </remarks>

        public void SetCanDoValueProcessing(bool canDo)
        {
            // Stored even with no device, so a device created later still gets it through
            // UpdateModbusDevice.
            _canDoValueProcessing = canDo;

            ModbusDevice?.SetCanDoValueProcessing(_canDoValueProcessing, _canDoValueProcessingWaitTimeInMs);
        }

        #endregion

        #region Live/Serial Wrapper

        /// <remarks>
        /// SympholightCore builds on an SoB core, where live devices don't need to work with serial device stuff and serial ports.
        /// This wrapper encapsulates the serial stuff.
        /// </remarks>

        public void SetLiveSerialInterface(ISerialInterface serialInterface)
        {
            // if nothing changes, do nothing
            if (_liveSerialInterface == serialInterface)
            {
                // Without this check, a repeated call would detach the handler and attach it
                // twice, and would also reset the wait time.
                return;
            }

            // if currently valid, remove event handler
            if (_liveSerialInterface != null)
            {
                _liveSerialInterface.DataReceived -= HandleLiveSerialInterfaceDataReceived;
            }

            // set new val
            _liveSerialInterface = serialInterface;

            // if new val is valid, set up event handling
            if (_liveSerialInterface != null)
            {
                _liveSerialInterface.DataReceived += HandleLiveSerialInterfaceDataReceived;
            }

            // Pass serial interface to live device as well so it has knowledge about its interfaces
            if (_managedDevice?.LiveDevice is ILiveSerialRs485BusEndpoint liveDevice)
            {
                // Runs for null as well, so clearing the interface also clears it on the live
                // device.
                liveDevice.SerialInterface = _liveSerialInterface;
            }

            // if underlying Modbus device has support for serial ports, pass serial ID
            if (ModbusDevice is ISerialModbusDevice serialModbusDevice)
            {
                // Guid.Empty when the interface is cleared or has no device.
                serialModbusDevice.SerialBusId = _liveSerialInterface?.Device?.ID ?? Guid.Empty;

                // This also runs when the interface is set to null, as in Dispose.
                _canDoValueProcessingWaitTimeInMs = 5000;
                serialModbusDevice.SetCanDoValueProcessing(_canDoValueProcessing, _canDoValueProcessingWaitTimeInMs);
            }
        }

        #endregion

        #endregion

        #endregion
    }
} 
