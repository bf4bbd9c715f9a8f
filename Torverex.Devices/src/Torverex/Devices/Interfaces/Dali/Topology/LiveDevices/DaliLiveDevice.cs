/*
 * Keeps the live state of one device found on a DALI line (online, collision, type mismatch, line
 * readiness, assigned system device) and keeps it in step with the device's configuration object.
 * SetIsOnline, SetIsCollision, SetTypeMatchError and HasSystemDevice recompute a status string,
 * which is pushed into the DaliDeviceConfiguration. Most of them also recompute whether live
 * properties may be edited, and then raise the matching events. The line engine's change events
 * drive IsLineReady, and the name attribute of an assigned system device drives the device name.
 * Subclasses assign DeviceConfiguration in their constructors, since the status and name paths
 * cast it and write to it.
 */
using System;
using System.Globalization;
using Torverex.Contracts.Internal.Commands;
using Torverex.Contracts.Internal.CommandScheduling;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.LogAndError;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using InstantDeviceCommandType = Torverex.Devices.Contracts.Internal.Dali.Engine.DaliInstantDeviceCommand.InstantCommandType;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    internal class DaliLiveDevice : DaliLiveBaseDevice<DaliDeviceAddress>, ILiveDaliDevice
    {
        /// <summary>
        /// Engine of the line this device sits on. It receives the instant notification command,
        /// and its change event is subscribed to in the constructor.
        /// </summary>
        protected readonly IDaliLineEngine LineEngine;
        /// <summary>
        /// Never reassigned, so IsAvailable always reports true.
        /// </summary>
        private readonly bool _isDeviceOnlineSupported = true;

        private ISystemDevice _systemDevice;
        private bool _deviceNotificationEnabled;
        /// <summary>
        /// Read and compared under _propertyLock; see DeviceStatus.
        /// </summary>
        private string _deviceStatus;

        private bool _isOnline;
        private bool _isLineReady;
        private bool _hasSystemDevice;
        private bool _isLivePropertyEditable;
        private bool _isCollision;
        private bool _isWaitForUpdate;
        private bool _isTypeMatchError;
        private readonly object _propertyLock = new object();
        private readonly DaliDeviceAddress _deviceAddress;
        private readonly ISystemDeviceType _deviceType;
        private readonly ILiveDaliDevice _parentDevice;

        #region Constructors

        /// <summary>
        /// The device starts offline, not editable, waiting for update and with a logarithmic
        /// dimming curve. IsLineReady stays false until the engine reports Ready, and
        /// DeviceConfiguration is left for the subclass to assign.
        /// </summary>
        internal DaliLiveDevice(IDevicesManager deviceManager, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, bool isCollision)
            : base(deviceManager, LiveDeviceType.DaliDevice)
        {
            _parentDevice = parentLiveDevice;
            _deviceAddress = realDeviceAddress;

            LineEngine = lineEngine;
            _isOnline = false;
            _isLivePropertyEditable = false;
            _isWaitForUpdate = true;
            DimmingCurve = DaliBallastDimmingCurveType.Logarithmic;

            IsCollision = isCollision;
            DoUpdateSystemDeviceNameOnLiveDeviceNameChanged = false;
            _deviceType = deviceType;
            // Runs after _deviceAddress is assigned, because RealDeviceAddress reads that field.
            Identifier = RealDeviceAddress;

            // Every later engine change event updates IsLineReady through
            // LineEngineChangedHandler.
            LineEngine.LineEngineChanged += LineEngineChangedHandler;

            InitializeBusInterfaces(new[] { new LiveBusInterface(this, Topology.DaliLineInputBusInterface.Type) });
        }
        #endregion

        #region Properties


        public DaliDeviceAddress RealDeviceAddress { get { return _deviceAddress; } }
        public ISystemDeviceType Type { get { return _deviceType; } }
        public ILiveDaliDevice ParentLiveDevice { get { return _parentDevice; } }

        public bool IsCollision
        {
            get { return _isCollision; }
            private set { _isCollision = value; }
        }

        public bool IsWaitForUpdate
        {
            get { return _isWaitForUpdate; }
            private set { _isWaitForUpdate = value; }
        }

        public override bool IsOnline { get { return _isOnline; } }
        public override bool IsAvailable { get { return _isDeviceOnlineSupported; } }

        public string DeviceStatus
        {
            get { lock (_propertyLock) { return _deviceStatus; } }

            set
            {
                // The lock covers only the compare and the store. An unchanged value returns
                // before the configuration is touched, and the configuration write below happens
                // outside the lock.
                lock (_propertyLock)
                {
                    if (_deviceStatus == value) { return; }
                    _deviceStatus = value;
                }

                ((DaliDeviceConfiguration)DeviceConfiguration).SetDeviceStatus(DeviceStatus);
            }
        }

        public override bool IsDeviceNotificationEnabled
        {
            get
            {
                return _deviceNotificationEnabled;
            }
            set
            {
                if (value == _deviceNotificationEnabled) { return; }

                // The flag is stored before the address check, so short addresses 64 and above
                // keep the new setting without anything being sent to the line.
                _deviceNotificationEnabled = value;

                // we do not have to attach to virtual devices or groups - they do not have TI ID -> a device on line
                if (RealDeviceAddress.ShortAddress >= 64) { return; }

                // Sends NotificationsEnabled to the single short address, with 1 for true and 0
                // for false.
                LineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Single,
                        RealDeviceAddress.ShortAddress, InstantDeviceCommandType.NotificationsEnabled, (uint) (value ? 1 : 0), 0));
            }
        }

        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        public bool HasSystemDevice
        {
            get { return _hasSystemDevice; }
            set
            {
                // Setting the same value does nothing. A real change updates the status, then the
                // editable state, then raises HasSystemDeviceChanged, in that order.
                if (_hasSystemDevice == value) { return; }
                _hasSystemDevice = value;

                UpdateDeviceStatus();
                UpdateLivePropertyEditableState();
                OnHasSystemDeviceChanged();
            }
        }

        public bool IsLivePropertyEditable
        {
            get { return _isLivePropertyEditable; }
            set
            {
                if (_isLivePropertyEditable == value) { return; }
                _isLivePropertyEditable = value;
                OnIsLivePropertyEditableChanged(EventArgs.Empty);
            }
        }

        public bool IsLineReady
        {
            get { return _isLineReady; }
            set
            {
                if (_isLineReady == value) { return; }
                _isLineReady = value;
                // Editable state depends on line readiness, so a Ready event from the engine can
                // make live properties editable.
                UpdateLivePropertyEditableState();
            }
        }

        public DaliBallastDimmingCurveType DimmingCurve { get; set; }
        #endregion

        #region Events

        public event EventHandler LivePropertyChanged;
        public event EventHandler IsLivePropertyEditableChanged;
        public event EventHandler IsCollisionChanged;
        public event EventHandler IsWaitForUpdateChanged;
        public event EventHandler HasSystemDeviceChanged;

        #endregion

        #region Methods

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // A system device whose Type differs is ignored. A null argument has a null type, so
            // it is ignored too unless Type itself is null.
            if ((systemDevice?.Type) != Type) { return; }

            // The cast needs the concrete SystemDevice. Assigning it also updates HasSystemDevice
            // and the configuration's Device.
            Object_AssignSystemDevice((SystemDevice)systemDevice);

            // If a system device exists, we use the system devices name for this device.
            if (_systemDevice != null && !String.IsNullOrEmpty(_systemDevice.Name))
            {
                // The name and the attribute handler are applied only when the system device has a
                // non-empty name; a nameless one leaves the live name as it was.
                Object_ApplyName(_systemDevice.Name);
                _systemDevice.Model.AttributeChanged += SystemDeviceAttributeChangedHandler;
            }
        }

        public override void RemoveSystemDevice()
        {
            // The old device is kept so its handler can be detached after the field is cleared.
            var oldSystemDevice = _systemDevice;
            Object_AssignSystemDevice(null);

            if (oldSystemDevice != null)
            {
                oldSystemDevice.Model.AttributeChanged -= SystemDeviceAttributeChangedHandler;
                // Only a device that actually had a system device gets its name reset to the
                // default.
                Object_ApplyName(CreateDefaultName());
            }
        }

        public ISystemDevice GetSystemDevice()
        {
            return _systemDevice;
        }

        public void SetIsOnline(bool value)
        {
            // There is no equality check, so each call recomputes status and editable state and
            // raises the online-changed event, even if the value is unchanged.
            _isOnline = value;

            UpdateDeviceStatus();
            UpdateLivePropertyEditableState();

            OnIsOnlineChanged(EventArgs.Empty);
        }

        public void SetIsCollision(bool value)
        {
            // Like SetIsOnline, this always raises IsCollisionChanged. The editable state is not
            // recomputed because it does not depend on collisions.
            IsCollision = value;

            UpdateDeviceStatus();

            OnIsCollisionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Marks an input instance whose type on the line differs from its configured type; the
        /// status shows it like a collision.
        /// </summary>
        public void SetTypeMatchError(bool value)
        {
            _isTypeMatchError = value;

            // Only the status is recomputed; no event is raised.
            UpdateDeviceStatus();
        }

        public void SetIsWaitForUpdate(bool value)
        {
            // IsWaitForUpdateChanged is raised on every call, whether or not the value changed.
            IsWaitForUpdate = value;

            OnIsWaitForUpdateChanged(EventArgs.Empty);
        }

        protected string CreateDefaultName()
        {
            string name;
            // For example, a DaliStandard device at short address 5 gets "STD Device 5 # ". The
            // invariant culture keeps the digits free of local formatting, and the default branch
            // uses the type name instead of the address.
            switch (RealDeviceAddress.ProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    name = "STD Device " + RealDeviceAddress.ShortAddress.ToString(CultureInfo.InvariantCulture) + " # ";
                    break;
                case DaliProtocolType.SyrovioInput:
                    name = "EHT Device " + RealDeviceAddress.ShortAddress.ToString(CultureInfo.InvariantCulture) + " # ";
                    break;
                case DaliProtocolType.DaliInput:
                    name = "Unknown Device " + RealDeviceAddress.ShortAddress.ToString(CultureInfo.InvariantCulture) + " # ";
                    break;
                default:
                    name = "Unknown Device " + Type.Name + " # ";
                    break;
            }

            return name;
        }

        protected void NotifyPropertyChanged()
        {
            // Raised with empty arguments; the subclasses call this from their live property
            // setters only when a value actually changes.
            var handler = LivePropertyChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Event handler

        private void LineEngineChangedHandler(object sender, DaliLineEngineEventArgs e)
        {
            // Any event type other than Ready marks the line as not ready.
            IsLineReady = (e.EventType == DaliLineEngineEventArgs.DaliLineEngineEventType.Ready);
        }

        private void Object_ApplyName(string name)
        {
            // Writes through the configuration's name property, then raises the change
            // notification with Name and the new name.
            DeviceConfiguration.SetPropertyValue(DeviceConfiguration.NameProperty, name);

            NotifyPropertyChanged(new ValueChangedEventArgs<string>(Name, name));
        }

        private void Object_AssignSystemDevice(SystemDevice systemDevice)
        {
            _systemDevice = systemDevice;
            HasSystemDevice = _systemDevice != null;

            ((DaliDeviceConfiguration) DeviceConfiguration).Device = systemDevice;
        }

        private void SystemDeviceAttributeChangedHandler(object sender, AttributeEventArgs attributeEventArgs)
        {
            var changedAttrib = attributeEventArgs.Attribute;
            // Reacts only to the name attribute of the currently assigned system device. Other
            // attributes, and attributes owned by anything else, are ignored.
            if (changedAttrib.Owner != _systemDevice || changedAttrib.Descriptor != changedAttrib.Owner.NameAttributeDescriptor) { return; }

            Object_ApplyName(_systemDevice.Name);
        }

        private void UpdateDeviceStatus()
        {
            if (_isOnline)
            {
                // Being offline overrides every flag. Online with a system device and a collision
                // gives "Online.Collision". Online with no system device and no flags gives the
                // configuration's default text. A type mismatch appends ".TypeMatchError" last.
                DeviceStatus = (HasSystemDevice ? "Online" : DaliDeviceConfiguration.DefaultDeviceStatusText) + (IsCollision ? ".Collision" : "") + (_isTypeMatchError ? ".TypeMatchError" : "");
            }
            else
            {
                DeviceStatus = "Offline";
            }
        }

        private void UpdateLivePropertyEditableState()
        {
            // Editable only when no system device is assigned, the device is online and the line
            // is ready. For example, a device online on a ready line that has a system device
            // stays read-only.
            IsLivePropertyEditable = !HasSystemDevice && IsOnline && IsLineReady;
        }

        private void OnIsCollisionChanged(EventArgs args)
        {
            var handler = IsCollisionChanged;
            handler?.Invoke(this, args);
        }

        private void OnIsWaitForUpdateChanged(EventArgs args)
        {
            var handler = IsWaitForUpdateChanged;
            handler?.Invoke(this, args);
        }

        private void OnHasSystemDeviceChanged()
        {
            var handler = HasSystemDeviceChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void OnIsLivePropertyEditableChanged(EventArgs args)
        {
            var handler = IsLivePropertyEditableChanged;
            handler?.Invoke(this, args);
        }

        #endregion
    }
}
