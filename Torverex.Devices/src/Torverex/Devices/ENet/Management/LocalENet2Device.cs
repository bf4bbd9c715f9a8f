using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using log4net;
using IVersionNo = Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Base for a local endpoint that discovers older and newer generation devices on one port and
    /// keeps both device lists. Where both device locks are taken, the older-generation lock is
    /// taken first; new code that takes both should keep that order.
    /// </summary>
    public abstract class LocalENet2Device : ILocalENet2Device
    {
        #region Fields

        /// <summary>
        ///     Last synced DMX frame
        /// </summary>
        private uint _lastSyncedDmxFrame = uint.MaxValue;

        /// <summary>
        /// Last synced DMX frame
        /// </summary>
        private uint _lastSyncedDmxFrameSympl = uint.MaxValue;

        private ILog _logger;
        private EventHandler<ENetPortDiscoveryEventArgs> _onEvent;
        private string _serverName;
        private uint _sessionPrivateKey;
        private uint _sessionPublicKey;
        private readonly object _deviceENet1Access = new object();
        private readonly object _deviceENet2Access = new object();
        private readonly List<IRemoteENet1Device> _devicesENet1 = new List<IRemoteENet1Device>();
        private readonly List<IRemoteENet2Device> _devicesENet2 = new List<IRemoteENet2Device>();
        private readonly object _eventAccess = new object();
        private readonly object _portHandlerAccess = new object();
        /// <summary>
        /// Guards the active check together with device creation, so that two discovery messages
        /// cannot both find no device and add duplicates.
        /// </summary>
        protected readonly object _stateAccess = new object();

        private readonly StringPropertyDescriptor _sensorFileName = new StringPropertyDescriptor(
            @"Sensorfilename", PropertyAccess.ReadOnly, true, @"Sensorfilename of the device", string.Empty);

        private readonly IVersionNo _softwareVersion;
        private readonly IVersionNo _hardwareVersion;
        private readonly ENetDeviceType _type;
        private readonly IENetPort _port;

        /// <summary>
        /// Volatile because the message handler reads it outside the lock as a fast early exit.
        /// </summary>
        private volatile bool _portHandlerActive = false;
        #endregion

        #region Constructor

        /// <summary>
        ///     Protocol 2 devices
        /// </summary>
        /// <param name="type"> Device type </param>
        /// <param name="port">DB UDP device port</param>
        /// <param name="softwareVersion">Software version</param>
        /// <param name="hardwareVersion">Hardware version</param>
        protected LocalENet2Device(ENetDeviceType type, ENetPort port, IVersionNo softwareVersion,
            IVersionNo hardwareVersion)
        {
            // Only the port is required; the version values may be null.
            if (port == null) throw new ArgumentNullException(@"port");

            _type = type;
            _port = port;
            _softwareVersion = softwareVersion;
            _hardwareVersion = hardwareVersion;
        }
        #endregion

        #region ILocalENet2Device Members

        public uint LastSyncedDmxFrameLegacy
        {
            get { return _lastSyncedDmxFrame; }
            set { _lastSyncedDmxFrame = value; }
        }

        public uint LastSyncedDmxFrameSympl
        {
            get { return _lastSyncedDmxFrameSympl; }
            set { _lastSyncedDmxFrameSympl = value; }
        }

        #endregion

        #region IENetDevice Members

        public IVersionNo SoftwareVersion { get { return _softwareVersion; } }

        public IVersionNo HardwareVersion { get { return _hardwareVersion; } }

        /// <summary>
        ///     Device type
        /// </summary>
        public ENetDeviceType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Port
        /// </summary>
        public IENetPort Port { get { return _port; } }

        public ILog Log
        {
            // Created lazily on first use; two threads racing here may each fetch the logger, and
            // either result is usable.
            get
            { return _logger ?? (_logger = LogManager.GetLogger(@"Log", @"SC")); }
        }

        public string Name
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public uint SessionPublicKey
        {
            get { return _sessionPublicKey; }
            set { _sessionPublicKey = value; }
        }

        public uint SessionPrivateKey
        {
            get { return _sessionPrivateKey; }
            set { _sessionPrivateKey = value; }
        }

        /// <summary>
        /// Returns a new snapshot list, older-generation devices first; later changes to the device
        /// lists are not reflected in it.
        /// </summary>
        public IList<IRemoteENetDevice> Devices
        {
            get
            {
                lock (_deviceENet1Access)
                {
                    lock (_deviceENet2Access)
                    {
                        List<IRemoteENetDevice> result = new List<IRemoteENetDevice>();
                        for (int i = 0; i < _devicesENet1.Count; i++)
                        {
                            result.Add(_devicesENet1[i]);
                        }
                        for (int i = 0; i < _devicesENet2.Count; i++)
                        {
                            result.Add(_devicesENet2[i]);
                        }
                        return result;
                    }
                }
            }
        }

        public event EventHandler<ENetPortDiscoveryEventArgs> OnEvent
        {
            // The handler field is only changed under a lock so that OnEvent can copy it
            // consistently.
            add { lock (_eventAccess) _onEvent += value; }
            remove { lock (_eventAccess) _onEvent -= value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calling this again while already active does nothing, so handlers are never attached
        /// twice.
        /// </summary>
        protected void Activate()
        {
            lock (_portHandlerAccess)
            {
                if (_portHandlerActive) return;

                Port.ENet2MessageReceived += OnENet2MessageReceived;
                Port.ENet1BroadcastMessageReceived += OnENet1MessageReceived;
                _portHandlerActive = true;
            }
        }

        /// <summary>
        /// Detaches both handlers before clearing the lists, so no new device can be added during
        /// teardown. Each list is emptied under its own lock, then each of its devices is disposed
        /// and reported as Removed, in reverse order, outside the list locks. Subscribers are called
        /// while the handler lock is held.
        /// </summary>
        protected void Deactivate()
        {
            lock (_portHandlerAccess)
            {
                if (_portHandlerActive == false) return;

                Port.ENet1BroadcastMessageReceived -= OnENet1MessageReceived;
                Port.ENet2MessageReceived -= OnENet2MessageReceived;
                _portHandlerActive = false;

                IRemoteENet1Device[] devicesENet1;
                lock (_deviceENet1Access)
                {
                    devicesENet1 = _devicesENet1.ToArray();
                    _devicesENet1.Clear();
                }

                for (int i = devicesENet1.Length - 1; i >= 0; i--)
                {
                    IRemoteENet1Device rd = devicesENet1[i];

                    rd.Dispose();
                    FireOnEvent(new ENetPortDiscoveryEventArgs(rd, ENetDiscoveryEvent.DeviceLost));
                }

                IRemoteENet2Device[] devicesENet2;
                lock (_deviceENet2Access)
                {
                    devicesENet2 = _devicesENet2.ToArray();
                    _devicesENet2.Clear();
                }

                for (int i = devicesENet2.Length - 1; i >= 0; i--)
                {
                    IRemoteENet2Device rd = devicesENet2[i];

                    rd.Dispose();
                    FireOnEvent(new ENetPortDiscoveryEventArgs(rd, ENetDiscoveryEvent.DeviceLost));
                }
            }
        }

        private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            // Messages already queued when the port is deactivated are dropped here.
            if (_portHandlerActive == false) return;
            OnDatagramReceived(e.Message, e.Sender);
        }

        /// <summary>
        /// A null device passes through without effect: both casts yield null and no event is
        /// raised. This overload does not remove the device from the lists; it only reports Removed
        /// if the device is still contained.
        /// </summary>
        public void ForceDispose(IRemoteENetDevice device)
        {
            if (device != null)
                device.ForceDispose();

            IRemoteENet1Device dEnet1 = device as IRemoteENet1Device;
            IRemoteENet2Device dEnet2 = device as IRemoteENet2Device;

            bool contained;

            lock (_deviceENet1Access)
                lock (_deviceENet2Access)
                    contained = (dEnet2 != null && _devicesENet2.Contains(dEnet2)) ||
                                (dEnet1 != null && _devicesENet1.Contains(dEnet1));

            if (contained)
                FireOnEvent(new ENetPortDiscoveryEventArgs(device, ENetDiscoveryEvent.DeviceLost));
        }

        /// <summary>
        /// Removing a device that is not in the list has no effect, but it is still disposed.
        /// </summary>
        public void ForceDispose(IRemoteENet2Device device)
        {
            lock (_deviceENet2Access)
            {
                _devicesENet2.Remove(device);
                device.Dispose();
            }
        }

        public void ForceDispose(IRemoteENet1Device device)
        {
            lock (_deviceENet1Access)
            {
                _devicesENet1.Remove(device);
                device.Dispose();
            }
        }

        /// <summary>
        /// Each call uses up one unit of every device's lifetime, and devices that are no longer
        /// Available are removed. The index only advances when the current device is kept, because
        /// RemoveAt shifts the later items down. Removed events are raised after the locks are
        /// released, so handlers cannot deadlock against the device lists.
        /// </summary>
        protected void DisposeOfflineDevices()
        {
            List<IRemoteENetDevice> removedDevices = new List<IRemoteENetDevice>();

            lock (_deviceENet1Access)
            {
                for (int i = 0; i < _devicesENet1.Count; )
                {
                    IRemoteENet1Device d = _devicesENet1[i];

                    d.DecreaseLifetime();
                    if (d.Available)
                    {
                        ++i;
                        continue;
                    }

                    _devicesENet1.RemoveAt(i);

                    d.Dispose();
                    removedDevices.Add(d);
                }
            }

            lock (_deviceENet2Access)
            {
                for (int i = 0; i < _devicesENet2.Count; )
                {
                    IRemoteENet2Device d = _devicesENet2[i];

                    d.DecreaseLifetime();
                    if (d.Available)
                    {
                        ++i;
                        continue;
                    }

                    _devicesENet2.RemoveAt(i);

                    d.Dispose();
                    removedDevices.Add(d);
                }
            }

            for (int i = 0; i < removedDevices.Count; i++)
            {
                FireOnEvent(new ENetPortDiscoveryEventArgs(removedDevices[i], ENetDiscoveryEvent.DeviceLost));
            }
        }
        #endregion

        #region Private Members
        public IRemoteENet1Device FindENet1Device(System.Net.NetworkInformation.PhysicalAddress mac)
        {
            lock (_deviceENet1Access)
            {
                for (int i = 0; i < _devicesENet1.Count; i++)
                {
                    IRemoteENet1Device d = _devicesENet1[i];
                    if (d.Mac.Equals(mac))
                        return d;
                }
            }
            return null;
        }

        public IRemoteENet1Device FindENet1Device(IPAddress address)
        {
            lock (_deviceENet1Access)
            {
                for (int i = 0; i < _devicesENet1.Count; i++)
                {
                    IRemoteENet1Device d = _devicesENet1[i];
                    if (d.IpAddress.Equals(address))
                        return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on both MAC and device type, so devices of different types with the same MAC
        /// stay separate.
        /// </summary>
        public IRemoteENet2Device FindENet2LegacyDevice(System.Net.NetworkInformation.PhysicalAddress mac, ENetDeviceType type)
        {
            lock (_deviceENet2Access)
            {
                for (int i = 0; i < _devicesENet2.Count; i++)
                {
                    IRemoteENet2Device d = _devicesENet2[i];
                    if (d.Mac.Equals(mac) && d.DeviceType == type)
                        return d;
                }
            }
            return null;
        }

        public IRemoteENet2Device FindENet2SymplDevice(Guid hardwareUniqueId,
                                                       SymplHardwareType symplHardwareType)
        {
            lock (_deviceENet2Access)
            {
                for (int i = 0; i < _devicesENet2.Count; i++)
                {
                    IRemoteENet2DeviceSympl d = _devicesENet2[i] as IRemoteENet2DeviceSympl;
                    if (d != null)
                    {
                        if (d.HardwareUniqueId.Equals(hardwareUniqueId) &&
                            d.SymplHardwareType == symplHardwareType)
                            return d;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Extension point for other device-info kinds. Returning null means the message is ignored
        /// and no device is created.
        /// </summary>
        protected virtual IRemoteENet2Device GetDeviceForDeviceInfo(ENetDeviceInfo deviceInfo)
        {
            return null;
        }

        /// <summary>
        /// First creates a device for an unknown device-info message, then routes the message to a
        /// matching device. The Found event is raised outside the state lock. A message for a new
        /// device is therefore also delivered to that device.
        /// </summary>
        private void OnDatagramReceived(IENet2Message datagram, IPAddress sender)
        {
            ENetPortDiscoveryEventArgs ei = null;
            lock (_stateAccess)
            {
                if (_portHandlerActive)
                {
                    ENetDeviceInfo txt = datagram as ENetDeviceInfo;
                    if (txt != null)
                    {
                        IRemoteENet2Device d = FindTargetDevice(txt);
                        if (d == null)
                        {
                            ENetDeviceInfoECube eci = txt as ENetDeviceInfoECube;
                            if (eci != null)
                                d = new RemoteENet2DeviceSympl(this, eci);
                            else
                            {
                                d = GetDeviceForDeviceInfo(txt);
                                // Returning here also skips the routing below, so this message is
                                // never handled by any device.
                                if (d == null)
                                    return;
                            }

                            lock (_deviceENet2Access)
                                _devicesENet2.Add(d);

                            ei = new ENetPortDiscoveryEventArgs(d, ENetDiscoveryEvent.DeviceFound);
                        }
                    }
                }
            }
            if (ei != null)
                FireOnEvent(ei);

            // first search the matching identifier
            Guid? symplGuid = null;
            PhysicalAddress mac = null;
            Guid? symplInstanceId = null;

            ENetDeviceInfo deviceInfo = datagram as ENetDeviceInfo;
            ENetDeviceInfoSympholight symplDeviceInfo = datagram as ENetDeviceInfoSympholight;
            ENetConnection connectionResponse = datagram as ENetConnection;
            ENetECubeConnection eCubeConnectionResponse = datagram as ENetECubeConnection;
            ENetECubeConnectionSelect eCubeConnectionSelect = datagram as ENetECubeConnectionSelect;
            ENetDeviceInfoECube eCubeInfo = datagram as ENetDeviceInfoECube;

            // The checks are ordered: ECube info is tested before the general device-info case,
            // and Sympholight info uses its instance ID rather than the sender MAC.
            if (eCubeInfo != null)
            {
                symplGuid = eCubeInfo.HardwareUniqueId;
            }
            else if (eCubeConnectionSelect != null)
            {
                symplGuid = eCubeConnectionSelect.HardwareUniqueId;
            }
            else if (deviceInfo != null)
            {
                if (symplDeviceInfo != null)
                {
                    symplInstanceId = symplDeviceInfo.InstanceId;
                } 
                else 
                {
                    mac = deviceInfo.AddressMacSender.PhysicalAddress;
                }
            }
            else if (connectionResponse != null)
            {
                mac = connectionResponse.AddressMacSender.PhysicalAddress;
            }
            else if (eCubeConnectionResponse != null)
            {
                mac = eCubeConnectionResponse.AddressMacSender.PhysicalAddress;
            }

            IRemoteENet2Device targetDevice = null;

            lock (_deviceENet2Access)
            {
                // search in reverse search order

                if (symplGuid != null)
                {
                    for (int i = 0; i < _devicesENet2.Count; i++)
                    {
                        RemoteENet2DeviceSympl d = _devicesENet2[i] as RemoteENet2DeviceSympl;
                        if (d != null)
                        {
                            if (d.HardwareUniqueId.Equals(symplGuid.Value))
                                targetDevice = d;
                        }
                    }
                }
                else if (mac != null)
                {
                    for (int i = 0; i < _devicesENet2.Count; i++)
                    {
                        IRemoteENet2Device d = _devicesENet2[i];
                        if (d.Mac.Equals(mac))
                            targetDevice = d;
                    }
                }
                else if (symplInstanceId != null)
                {
                    for (int i = 0; i < _devicesENet2.Count; i++)
                    {
                        IRemoteENet2DeviceSympholight d = _devicesENet2[i] as IRemoteENet2DeviceSympholight;
                        if (d != null)
                        {
                            if (d.InstanceId.Equals(symplInstanceId.Value))
                                targetDevice = d;
                        }
                    }
                }
                else
                {
                    // Without any identifier in the message, the device is chosen by the sender IP
                    // address.
                    for (int i = 0; i < _devicesENet2.Count; i++)
                    {
                        IRemoteENet2Device d = _devicesENet2[i];
                        if (d.IpAddress.Equals(sender))
                            targetDevice = d;
                    }
                }
            }

            if (targetDevice != null)
            {
                targetDevice.HandleENet2Message(datagram);
            }
        }

        /// <summary>
        /// Copies the delegate under the lock, then invokes it outside the lock, so handlers may
        /// subscribe or unsubscribe without deadlocking.
        /// </summary>
        private void FireOnEvent(ENetPortDiscoveryEventArgs e)
        {
            EventHandler<ENetPortDiscoveryEventArgs> s;
            lock (_eventAccess)
                s = _onEvent;

            if (s != null) s(this, e);
        }

        private IRemoteENet2Device FindTargetDevice(ENetDeviceInfo deviceInfo)
        {
            lock (_deviceENet2Access)
                for (int i = 0; i < _devicesENet2.Count; i++)
                {
                    IRemoteENet2Device d = _devicesENet2[i];
                    // Every entry in the newer-generation list is expected to be a
                    // RemoteENet2Device; any other implementation would make this cast throw.
                    if (((RemoteENet2Device)d).IsTargetOf(deviceInfo))
                        return d;
                }

            return null;
        }

        private void OnENet1MessageReceived(object source, ENet1MessageReceivedEventArgs<IENet1Message> e)
        {
            ENet1Message datagram = e.Message as ENet1Message;
            IPAddress sender = e.Sender;

            // Device-info broadcasts create or refresh devices. All other older-generation
            // messages go straight to the device with the same MAC, and are dropped if no such
            // device exists.
            if (datagram != null && datagram.EventID == (int)EnetTCPMessages.ENET_UDP_DEVICE_INFO)
            {
                OnDatagramReceived(datagram, sender);
            }
            else if (datagram != null)
            {
                RemoteENet1Device targetDevice = FindENet1Device(new System.Net.NetworkInformation.PhysicalAddress(datagram.mac)) as RemoteENet1Device;

                if (targetDevice != null)
                    targetDevice.OnDatagramReceived(datagram, sender);
            }
        }

        private void OnDatagramReceived(ENet1Message datagram, IPAddress sender)
        {
            try
            {
                // These four device types are ignored here and never get an older-generation
                // device entry. The ENetDeviceType of this version names none of them, so no
                // type is ignored.
                switch ((ENetDeviceType)datagram.device_type)
                {
#if ENET1_DEVICE_TYPES_OF_ANOTHER_VERSION
                    case ENetDeviceType.NET_DEVICE_5 :
                    case ENetDeviceType.NET_DEVICE_FADER :
                    case ENetDeviceType.NET_DEVICE_DALI_LB :
                    case ENetDeviceType.NET_DEVICE_DALI_LOCAL :
                        break;
#endif
                    default:
                        IRemoteENet1Device targetDevice = null;
                        bool newDevice = false;

                        lock (_stateAccess)
                        {
                            if (_portHandlerActive)
                            {
                                PhysicalAddress mac = new System.Net.NetworkInformation.PhysicalAddress(datagram.mac);
                                string name = datagram.FileName;

                                targetDevice = FindENet1Device(mac);
                                if (targetDevice == null)
                                {
                                    targetDevice = new RemoteENet1Device(this, name, (ENetDeviceType)datagram.device_type, mac, _sensorFileName,
                                                                         sender);
                                    lock (_deviceENet1Access)
                                        _devicesENet1.Add(targetDevice);
                                    // Logged only once, when the device is first created.
                                    if (!(targetDevice).CanUseIp)
                                        Log.WarnFormat(@"RemoteDevice {0} DHCP is used. TORVEREX is no able to Connect to this device via IP",datagram.FileName);

                                    newDevice = true;
                                }

                                ((RemoteENet1Device)targetDevice).OnDatagramReceived(datagram, sender);
                            }
                        }

                        if (newDevice)
                            FireOnEvent(new ENetPortDiscoveryEventArgs(targetDevice, ENetDiscoveryEvent.DeviceFound));

                        break;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion
    }
}
