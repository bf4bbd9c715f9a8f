/*
 * Finds ENet devices on the local IPv4 adapters and keeps one managed interface per remote device.
 * Enable opens an ENetPort for each adapter address that the filter allows and wraps it in an
 * ENetPortDiscoveryManager. That manager's found and lost events run through HandleFoundDevice and
 * HandleLostDevice, which create, rebind or drop IManagedENetInterface entries and raise
 * DeviceFound or DeviceLost. On network changes the port list is rebuilt, and show identity is
 * pushed to every port on load and save. _devicesAccess guards _devices and _portsAccess guards
 * _ports; HandleLostDevice takes _portsAccess while holding _devicesAccess, so keep that nesting
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet;
using Torverex.Devices.Network;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Base.Utils;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Each discovery manager gets this instance as its data provider, which is why the
    /// IENetSympholightDataProvider members live here next to the device bookkeeping.
    /// </summary>
    internal class ENetManager : IENetSympholightDataProvider, IENetManager, IDisposable
    {
        /// <summary>
        /// Filled lazily by the Log property; the init is not synchronized, so a race only repeats
        /// the GetLogger lookup.
        /// </summary>
        private static ILog _log;
        /// <summary>
        /// Second logger under a separate name; in this class it is used only when a port cannot be
        /// opened.
        /// </summary>
        private static ILog _notify;

        private static ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger("Log", "e:net")); }
        }

        private static ILog Notify
        {
            get { return _notify ?? (_notify = LogManager.GetLogger("Notify", "e:net")); }
        }

        #region IENetSympholightDataProvider implementation

        /// <summary>
        /// Passes straight through to the configuration, so a change here shows up in any other
        /// reader of that setting.
        /// </summary>
        bool IENetSympholightDataProvider.AutomaticNodeReplacementMode
        {
            get { return _sympholightConfiguration.IsAutomaticNodeReplacementEnabled; }
            set { _sympholightConfiguration.IsAutomaticNodeReplacementEnabled = value; }
        }

        ISympholightConfigurationInternal IENetSympholightDataProvider.Configuration
        {
            get { return _sympholightConfiguration; }
        }
                
        IPlatformFeatures IENetSympholightDataProvider.PlatformFeatures
        {
            get { return _platformFeatures; }
        }

        IDateTimeProvider IENetSympholightDataProvider.DateTimeProvider
        {
            get { return _dateTimeProvider; }
        }

        /// <summary>
        /// Expands the name template. A null template is first set to "%u (%h)"; then %u becomes
        /// the user name and %h the machine name. For example, user "ops" on machine "STAGE1" gives
        /// "ops (STAGE1)". The result is cached and rebuilt only when the template's hash changes,
        /// so repeated reads skip the string replacements.
        /// </summary>
        string IENetSympholightDataProvider.LocalName
        {
            get
            {
                if (_sympholightConfiguration.Name == null)
                {
                    _sympholightConfiguration.Name = "%u (%h)";
                }
                int hashCode = _sympholightConfiguration.Name.GetHashCode();
                if (hashCode != _lastNameHash)
                {
                    _resolvedNameCache = _sympholightConfiguration.Name
                        .Replace("%u", Environment.UserName)
                        .Replace("%h", Environment.MachineName);
                    _lastNameHash = hashCode;
                }
                return _resolvedNameCache;
            }
        }

        SympholightHardwareBase IENetSympholightDataProvider.HardwareBase
        {
            get { return _hardwareBase; }
        }

        long IENetSympholightDataProvider.EngineStartTime
        {
            get { return _engineCore.StartTime; }
        }

        long IENetSympholightDataProvider.EnginePosition
        {
            get { return _engineCore.Position; }
        }

        byte IENetSympholightDataProvider.EngineFps
        {
            // The constant 1,000,000 treats UpdateInterval as microseconds per frame, so 40000
            // gives 25. The byte cast keeps only the low 8 bits of larger results, and an interval
            // of zero throws DivideByZeroException.
            get { return (byte)(1000000 / _engineCore.UpdateInterval); }
        }

        #endregion

        // All IPAddresses of local adapters with their first ENetport
        public List<IPAddress> LocalIPsWithEnet { get; } = new List<IPAddress>();

        #region Implementation of IManagedENetInterfaceProvider

        public event EventHandler<ENetDeviceEventArgs> DeviceFound;
        public event EventHandler<ENetDeviceEventArgs> DeviceLost;

        /// <summary>
        /// Milliseconds, compared against deltas of Environment.TickCount.
        /// </summary>
        private const int RecalculationDeltaTime = 30 * 1000;
        /// <summary>
        /// Tick count of the last throttled recount; starts at 0, so the first read recounts once
        /// the tick counter is more than 30 000 past zero.
        /// </summary>
        private int _lastRecalculation;

        /// <summary>
        /// Reading recounts only when the last throttled recount is over 30 s old; otherwise the
        /// value cached by the latest recount is returned, which may come from an interface or mute
        /// change.
        /// </summary>
        public int ControllersInShow
        {
            get
            {
                RecalculateControllers(_lastRecalculation);
                return _controllersInShow;
            }
            private set
            { _controllersInShow = value; }
        }

        /// <summary>
        /// Same 30 s throttle as ControllersInShow; both counts are always refreshed together by
        /// one recount.
        /// </summary>
        public int ConnectedControllers
        {
            get
            {
                RecalculateControllers(_lastRecalculation);
                return _connectedControllers;
            }
            private set
            {
                _connectedControllers = value;
            }
        }

        #endregion

        /// <summary>
        /// Only stores dependencies and subscribes to show and device events; no port is opened
        /// until Enable is called.
        /// </summary>
        public ENetManager(ISympholightConfigurationInternal sympholightConfiguration,
            SympholightHardwareBase hardwareBase,
            IDevicesManager devicesManager,
            IShowFileManager showFileManager,
            IRemoteInstanceManager remoteInstanceManager,
            IEngineCoreInternal engineCore,
            IControllerTemperatureProvider controllerTemperatureProvider,
            IDateTimeProvider dateTimeProvider,
            IPlatformFeatures platformFeatures)
        {
            _sympholightConfiguration = sympholightConfiguration;
            _hardwareBase = hardwareBase;
            _devicesManager = devicesManager;
            _showFileManager = showFileManager;
            _remoteInstanceManager = remoteInstanceManager;
            _engineCore = engineCore;
            _controllerTemperatureProvider = controllerTemperatureProvider;
            _dateTimeProvider = dateTimeProvider;
            _platformFeatures = platformFeatures;
            // Same default as LocalName, so the hash below can never be taken from a null
            // template.
            if (_sympholightConfiguration.Name == null)
            {
                _sympholightConfiguration.Name = "%u (%h)";
            }
            // Off by one from the real hash, so the first LocalName read sees a mismatch and fills
            // the cache, which starts as an empty string.
            _lastNameHash = _sympholightConfiguration.Name.GetHashCode() - 1;
            _showFileManager.ShowLoaded += HandleShowFileManagerShowLoaded;
            _showFileManager.ShowSaved += HandleShowFileManagerShowSaved;
            _devicesManager.InterfacesChanged += HandleInterfacesChanged;
            _devicesManager.IsMutedChanged += HandleIsMutedChanged;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Calls the static RemoteENetDevice.StaticDispose once; later calls return early. Ports
        /// are shut down by Disable, not here.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            RemoteENetDevice.StaticDispose();
            _isDisposed = true;
        }

        #endregion

        /// <summary>
        /// Recounts at once, bypassing the 30 s throttle, and leaves _lastRecalculation unchanged.
        /// </summary>
        private void HandleInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> listChangedEventArgs)
        {
            RecalculateControllers();
        }

        /// <summary>
        /// Stores the mute state for the IsMuted property and recounts without the throttle.
        /// </summary>
        private void HandleIsMutedChanged(object sender, bool mute)
        {
            IsMuted = mute;
            RecalculateControllers();
        }

        /// <summary>
        /// The unchecked int subtraction keeps the delta right when TickCount wraps from
        /// int.MaxValue to int.MinValue. With last = int.MaxValue - 10000 and now = int.MinValue +
        /// 25000, the difference wraps to 35001, which is over 30000, so it recounts.
        /// </summary>
        private void RecalculateControllers(long lastRecalculation)
        {
            if (unchecked(Environment.TickCount - (int)lastRecalculation) > RecalculationDeltaTime)
            {
                RecalculateControllers();
                _lastRecalculation = Environment.TickCount;
            }
        }

        /// <summary>
        /// Counts interfaces with a SystemDevice as in the show, and those whose LiveDevice is a
        /// connected IManagedENetInterface as connected. For example, three interfaces, of which
        /// one has no SystemDevice, one has no LiveDevice and one is connected, give 2 in show and
        /// 1 connected. A live device of another type counts only toward the show total.
        /// </summary>
        private void RecalculateControllers()
        {
            var interfaces = _devicesManager.GetInterfaces();
            int newControllerCount = 0;
            int newConnectedCount = 0;
            for (int i = 0; i < interfaces.Length; i++)
            {
                if (interfaces[i].SystemDevice == null)
                {
                    continue;
                }
                newControllerCount++;
                if (interfaces[i].LiveDevice == null)
                {
                    continue;
                }
                IManagedENetInterface managedENetInterface = interfaces[i].LiveDevice as IManagedENetInterface;
                if (managedENetInterface == null || !managedENetInterface.IsConnected)
                {
                    continue;
                }
                newConnectedCount++;
            }
            ControllersInShow = newControllerCount;
            ConnectedControllers = newConnectedCount;
        }

        public string[] InterfaceFilter
        {
            get { return _interfaceFilter; }
            set
            {
                _interfaceFilter = value;

                // When the manager is already running, the filter takes effect at once by running
                // the network change handler with sender set to this, which also picks the shorter
                // disable log message.
                if (_enabled)
                {
                    HandleNetworkInterfaceChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sums the late datagram counters of every open port under the ports lock, so the total
        /// matches one consistent port list.
        /// </summary>
        public int LateDatagrams
        {
            get
            {
                var retVal = 0;
                lock (_portsAccess)
                {
                    for (int i = 0; i < _ports.Count; i++)
                    {
                        var discoveryManager = _ports[i];
                        retVal += discoveryManager.Port.LateDatagrams;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Calling it again while enabled does nothing; Disable must run before the port list can
        /// be rebuilt this way.
        /// </summary>
        public void Enable()
        {
            if (_enabled)
            {
                return;
            }

            // For each INetworkInterfaceProvider, check if any of its addresses fulfills the filter.
            // Then add network adapters for all these addresses.
            foreach (var adapter in NetworkInfo.Adapters)
            {
                //Check if the adapter is valid and fulfils our filter conditions.
                IList<(IPAddress address, IPAddress subnetMask)> validAddresses = new List<(IPAddress, IPAddress)>();
                // Addresses listed in InterfaceFilter are skipped and get no port at all.
                foreach (var addr in adapter.Ipv4Addresses)
                {
                    if (IsFiltered(addr.address))
                    {
                        continue;
                    }
                    validAddresses.Add(addr);
                }

                // Check if there are any subnets present at two or more interfaces
                // We do not want to run multiple instances on the same subnet, else the system would see every device multiple times
                List<long> takenSubnets = new List<long>();
                foreach (var addr in validAddresses)
                {
                    bool doDiscovery = true;
                    foreach (var other in validAddresses)
                    {
                        if (!addr.Equals(other) && Equals(addr.subnetMask, other.subnetMask) &&
                            ENetPort.SubnetEquals(addr.address, other.address, addr.subnetMask))
                        {
                            // ANDs the address with the mask as longs from the IPv4 Address
                            // property, giving the network address used as the key.
                            long subnetAddress = addr.address.Address & addr.subnetMask.Address;
                            if (takenSubnets.Contains(subnetAddress))
                            {
                                doDiscovery = false;
                                break;
                            }
                            takenSubnets.Add(subnetAddress);
                            break;
                        }
                    }
                    // An adapter named Ethernet with description D gives "\"Ethernet\" (D)", the
                    // text used in log messages.
                    string networkDescription = "\"" + adapter.Name + "\" (" + adapter.NetworkInterface.Description +")";
                    // Only ports that opened are recorded in LocalIPsWithEnet and in the
                    // configuration's enabled address list.
                    if (AddNetworkInterface(networkDescription, adapter.MacAddress, addr.address, addr.subnetMask, doDiscovery))
                    {
                        LocalIPsWithEnet.Add(addr.address);
                        _sympholightConfiguration.EnabledEnetIpAddresses.Add(addr.address.ToString());
                    }
                }
            }

            // Subscribe to changes of the network interface configuration, both for users and services
            NetworkInfo.Changed += HandleNetworkInterfaceChanged;

            // Set after subscribing, so Enable and Disable stay paired with the Changed
            // subscription.
            _enabled = true;
        }

        /// <summary>
        /// Unsubscribes first so no change event rebuilds ports during shutdown. The managed
        /// interface list is left untouched.
        /// </summary>
        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }

            // Unsubscribe the changes of the network interface configuration
            NetworkInfo.Changed -= HandleNetworkInterfaceChanged;

            // Get a snapshot of the known devices and empty the active device list to make sure
            // we don't have any problems with event recursion.
            List<ENetPortDiscoveryManager> ports;
            // The list is copied and cleared under the lock, and the ports are disabled outside
            // it. Discovery callbacks fired while they shut down then see an empty list and cannot
            // deadlock on the lock.
            lock (_portsAccess)
            {
                ports = new List<ENetPortDiscoveryManager>(_ports);
                _ports.Clear();
            }
            foreach (var port in ports)
            {
                // The discovery manager is disabled before its port, in the same order used for
                // stale ports in the change handler.
                port.Disable();
                port.Port.Disable();
            }
            LocalIPsWithEnet.Clear();
            _sympholightConfiguration.EnabledEnetIpAddresses.Clear();
            _enabled = false;
        }

        public uint GetLocalPerformanceIndex()
        { return  _platformFeatures.GetPerformanceIndex(); }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while devices are being
        /// added.
        /// </summary>
        public IManagedENetInterface[] GetDeviceArray()
        {
            lock (_devicesAccess)
            {
                return _devices.ToArray();
            }
        }

        /// <summary>
        /// Written only by the mute change handler.
        /// </summary>
        public bool IsMuted { get; private set; }

        /// <summary>
        /// Sends one copy of the message to the device broadcast address of each open port, holding
        /// the ports lock so the list cannot change during the loop.
        /// </summary>
        internal void SendBroadcast(IENet2Message message)
        {
            lock (_portsAccess)
            {
                for (int i = 0; i < _ports.Count; i++)
                {
                    var discoveryManager = _ports[i];
                    discoveryManager.Port.SendMessage(message, discoveryManager.Port.DeviceBroadcast, 0u, 0, 1);
                }
            }
        }

        /// <summary>
        /// Produces, for example, "Sympholight \"Stage\" (Hardware Identifier: X) is offline", with
        /// the device type's text first and msg last.
        /// </summary>
        private static string CreateLogEntry(IManagedENetInterface enetDevice, string msg)
        {
            return enetDevice.ENetDeviceType + " " +
                   "\"" + enetDevice.Name + "\" (" +
                   "Hardware Identifier: " + enetDevice.GetIdentifierString() + ") " + msg;
        }

        /// <summary>
        /// A device whose IP is not usable from the port is logged as an error, since it can only
        /// be reached through the other subnet.
        /// </summary>
        private static void LogOnline(IManagedENetInterface enetDevice, IRemoteENetDevice remoteENetDevice)
        {
            string ipString = remoteENetDevice.CanUseIp ? 
                string.Format("is online (IP: {0})", remoteENetDevice.IpAddress) :
                string.Format("is configured for a different subnet (IP: {0})", remoteENetDevice.IpAddress);
            if (remoteENetDevice.CanUseIp)
            {
                Log.Info(CreateLogEntry(enetDevice, ipString));
            }
            else
            {
                Log.Error(CreateLogEntry(enetDevice, ipString));
            }
        }

        #region Private methods

        /// <summary>
        /// A null filter lets every address through.
        /// </summary>
        private bool IsFiltered(IPAddress ipAddress)
        {
            return (_interfaceFilter != null) && _interfaceFilter.Contains(ipAddress.ToString());
        }

        /// <summary>
        /// Linear search returning the first interface whose Represents accepts the device, or
        /// null. Callers already hold _devicesAccess; the lock here is re-entrant for the same
        /// thread.
        /// </summary>
        private IManagedENetInterface FindManagedDevice(IRemoteENetDevice device)
        {
            lock (_devicesAccess)
            {
                for (int i = 0; i < _devices.Count; i++)
                {
                    var interFace = _devices[i];
                    if (interFace.Represents(device))
                    {
                        return interFace;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reconciles open ports with the current adapters. A port is kept only if an address
        /// matches its MAC, IP and mask exactly. Ports left in unknownAdapters are disabled, and
        /// unmatched addresses are queued for new ports. A changed mask or MAC therefore closes the
        /// old port and opens a new one.
        /// </summary>
        private void HandleNetworkInterfaceChanged(object sender, EventArgs e)
        {
            var adapters = NetworkInfo.Adapters;
            List<ENetPortDiscoveryManager> currentSnapshot;
            lock (_portsAccess)
            {
                currentSnapshot = new List<ENetPortDiscoveryManager>(_ports);
            }
            var availableAdaptersWithManagers = new List<ENetPortDiscoveryManager>();
            // Starts as every current port; each match removes its port, so what remains has no
            // adapter address left.
            var unknownAdapters = new List<ENetPortDiscoveryManager>(_ports);
            var unavailableAdapterConfig = new List<(string networkDescription, PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress subnetMask)>();

            foreach (var adapter in adapters)
            {
                foreach (var addr in adapter.Ipv4Addresses)
                {
                    ENetPortDiscoveryManager discoveryManager = null;
                    if (IsFiltered(addr.address))
                    {
                        continue;
                    }

                    //Check if the adapter is valid and fulfils our filter conditions
                    foreach (var ports in currentSnapshot)
                    {
                        if (ports.Port.PhysicalAddress.Equals(adapter.MacAddress) &&
                            addr.address.Equals(ports.Port.IpAddress) && 
                            addr.mask.Equals(ports.Port.SubnetMask))
                        {
                            discoveryManager = ports;
                            unknownAdapters.Remove(ports);
                            break;
                        }
                    }

                    if (discoveryManager != null)
                    {
                        availableAdaptersWithManagers.Add(discoveryManager);
                    }
                    else
                    {
                        string networkDescription = "\"" + adapter.Name + "\" (" + adapter.NetworkInterface.Description +")";
                        unavailableAdapterConfig.Add((networkDescription, adapter.MacAddress, addr.address, addr.mask));
                    }
                }
            }

            // update ENetManager entries in _ports
            lock (_portsAccess)
            {
                _ports.Clear();
                LocalIPsWithEnet.Clear();
                _sympholightConfiguration.EnabledEnetIpAddresses.Clear();
                _ports.AddRange(availableAdaptersWithManagers);
                LocalIPsWithEnet.AddRange(_ports.Select(manager => manager.Port.IpAddress));
                _sympholightConfiguration.EnabledEnetIpAddresses.AddRange(_ports.Select(manager => manager.Port.IpAddress.ToString()));
            }
            // Stale ports are shut down after the swap, so no other code sees them in _ports while
            // they close.
            foreach (var port in unknownAdapters)
            {
                port.Disable();
                port.Port.Disable();
                // The longer message is used when the trigger came from the network stack and not
                // from the InterfaceFilter setter.
                if (sender != this)
                {
                    Log.InfoFormat("Disabling port {0}:{1}, as the corresponding network adapter is no longer available.",
                        port.Port.IpAddress, 31772);
                }
                else
                {
                    Log.InfoFormat("Disabling port {0}:{1}.",
                        port.Port.IpAddress, 31772);
                }
            }

            foreach (var addAdapter in unavailableAdapterConfig)
            {
                bool doDiscovery = true;
                foreach (var network in LocalIPsWithEnet)
                {
                    if (ENetPort.SubnetEquals(network, addAdapter.ipAddress, addAdapter.subnetMask))
                    {
                        doDiscovery = false;
                        break;
                    }
                }
                if (AddNetworkInterface(addAdapter.networkDescription, addAdapter.physicalAddress, addAdapter.ipAddress, addAdapter.subnetMask, doDiscovery))
                {
                    LocalIPsWithEnet.Add(addAdapter.ipAddress);
                    _sympholightConfiguration.EnabledEnetIpAddresses.Add(addAdapter.ipAddress.ToString());
                }
            }
        }

        /// <summary>
        /// Returns false with a notify error if the port cannot be opened, and nothing is
        /// registered. Otherwise the manager is built with the executing assembly's major, minor
        /// and build numbers cast to byte, byte and ushort, plus a fixed 1.0.0.
        /// </summary>
        private bool AddNetworkInterface(string networkDescription, PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress subnetMask, bool doDiscovery)
        {
            var port = new ENetPort(networkDescription, physicalAddress, ipAddress, subnetMask);
            port.Enable();
            if (port.Enabled)
            {
                Log.InfoFormat("Using port {0}:{1} on network adapter {2}", port.IpAddress, 31772, networkDescription);
            }
            else
            {
                Notify.ErrorFormat("Cannot open port {0}:{1} on network adapter {2}", port.IpAddress, 31772, networkDescription);
                return false;
            }
            var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            var discoveryManager = new ENetPortDiscoveryManager(port, doDiscovery, new VersionNo((byte)assemblyVersion.Major, (byte)assemblyVersion.Minor, (ushort)assemblyVersion.Build),
                new VersionNo(1, 0, 0), this, _controllerTemperatureProvider, ENetDeviceType.Sympholight);
            // Subscribing and seeding show data before Enable means the manager holds the session
            // values and has a listener before it starts.
            discoveryManager.OnEvent += HandleDiscoveryEvent;
            UpdateDataFromShow(discoveryManager);

            // Added and enabled under the ports lock, so SendBroadcast and LateDatagrams never see
            // a half-started entry.
            lock (_portsAccess)
            {
                _ports.Add(discoveryManager);
                discoveryManager.Enable();
            }

            // Devices already in the manager's list after Enable are fed through the same found
            // logic as events.
            foreach (var remoteDevice in discoveryManager.Devices)
            {
                HandleFoundDevice(remoteDevice);
            }

            return true;
        }

        /// <summary>
        /// Only found and lost events are handled; any other event value is ignored.
        /// </summary>
        private void HandleDiscoveryEvent(object sender, ENetPortDiscoveryEventArgs args)
        {
            switch (args.Event)
            {
                case ENetDiscoveryEvent.DeviceFound:
                    HandleFoundDevice(args.Device);
                    break;
                case ENetDiscoveryEvent.DeviceLost:
                    HandleLostDevice(args.Device);
                    break;
            }
        }

        /// <summary>
        /// Handles four live interface types. If the new remote matches the interface's type, the
        /// old remote is force-disposed and the new one bound. Otherwise the interface is unbound
        /// first and the old remote disposed. It returns true for all four types, including the
        /// unbind case and a null enetDevice, and false for any other interface type, which is left
        /// unchanged.
        /// </summary>
        private static bool ReplaceDevice(
            IManagedENetInterface managedDevice,
            IRemoteENetDevice enetDevice)
        {
            IRemoteENetDevice oldDevice = managedDevice.Device;

            // Same pattern as the three blocks below; a change to one type's handling usually
            // belongs in all four.
            LiveENet1Interface liveENet1Interface = managedDevice as LiveENet1Interface;
            if (liveENet1Interface != null)
            {
                RemoteENet1Device remoteENet1Device = enetDevice as RemoteENet1Device;
                if (remoteENet1Device != null)
                {
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    liveENet1Interface.SetDevice(remoteENet1Device);
                    return true;
                }
                else
                {
                    liveENet1Interface.SetDevice(null);
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    return true;
                }
            }
            LiveENet2InterfaceLegacy liveENet2Interface = managedDevice as LiveENet2InterfaceLegacy;
            if (liveENet2Interface != null)
            {
                RemoteENet2DeviceLegacy remoteENet2Device = enetDevice as RemoteENet2DeviceLegacy;
                if (remoteENet2Device != null)
                {
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    liveENet2Interface.SetDevice(remoteENet2Device);
                    return true;
                }
                else
                {
                    liveENet2Interface.SetDevice(null);
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    return true;
                }
            }
            LiveENet2InterfaceSympl liveENet2SymplInterface = managedDevice as LiveENet2InterfaceSympl;
            if (liveENet2SymplInterface != null)
            {
                RemoteENet2DeviceSympl remoteENet2SymplDevice = enetDevice as RemoteENet2DeviceSympl;
                if (remoteENet2SymplDevice != null)
                {
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    liveENet2SymplInterface.SetDevice(remoteENet2SymplDevice);
                    return true;
                }
                else
                {
                    liveENet2SymplInterface.SetDevice(null);
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    return true;
                }
            }
            LiveENet2InterfaceSympholight liveENet2SympholightInterface = managedDevice as LiveENet2InterfaceSympholight;
            if (liveENet2SympholightInterface != null)
            {
                RemoteENet2DeviceSympholight remoteENet2SympholightDevice = enetDevice as RemoteENet2DeviceSympholight;
                if (remoteENet2SympholightDevice != null)
                {
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    liveENet2SympholightInterface.SetDevice(remoteENet2SympholightDevice);
                    return true;
                }
                else
                {
                    liveENet2SympholightInterface.SetDevice(null);
                    if (oldDevice != null)
                    {
                        oldDevice.DiscoveryDevice.ForceDispose(oldDevice);
                    }
                    return true;
                }
            }
            return false;
        }

        private void HandleFoundDevice(IRemoteENetDevice enetDevice)
        {
            IManagedENetInterface @interface;

            lock (_devicesAccess)
            {
                @interface = FindManagedDevice(enetDevice);
                if (@interface != null)
                {
                    IRemoteENetDevice activeRemote = @interface.Device;
                    if (activeRemote != null)
                    {
                        // If the device is configured to be reachable from IP networks, prefer this type of connection
                        if (activeRemote.CanUseIp && !enetDevice.CanUseIp)
                        {
                            // Disposing through the device's own discovery manager drops the
                            // duplicate; clearing @interface suppresses DeviceFound.
                            enetDevice.DiscoveryDevice.ForceDispose(enetDevice);
                            @interface = null;
                        }
                        else if (enetDevice is RemoteENet2DeviceSympholight)
                        {
                            // The IP preference check above runs first, so a Sympholight route
                            // without IP never reaches this branch while the active one has IP.
                            Log.InfoFormat("Found a second route to Sympholight '{0}' via network '{1}'. Remote IP: {2}", activeRemote.Name, enetDevice.DiscoveryDevice.Port.NetworkDescription, enetDevice.IpAddress);
                            var liveENet2SympholightInterface = @interface as LiveENet2InterfaceSympholight;
                            if (liveENet2SympholightInterface != null)
                            {
                                liveENet2SympholightInterface.NotifySecondaryRoute((RemoteENet2DeviceSympholight)enetDevice);
                            }
                            @interface = null;
                        }
                        else if (activeRemote.ConnectionUnreliable)
                        {
                            // A false result means the interface type has no replacement handling,
                            // so no event is raised. On success DeviceFound fires again for the
                            // same interface.
                            if (ReplaceDevice(@interface, enetDevice))
                            {
                                if (!enetDevice.CanUseIp)
                                {
                                    Log.WarnFormat("Device configured to a different subnet: {0}", enetDevice.Name);
                                }
                                Log.InfoFormat("{0}: Replacing known device on {1} with device on {2}", activeRemote.Name, activeRemote.DiscoveryDevice.Port.NetworkDescription, enetDevice.DiscoveryDevice.Port.NetworkDescription);
                            }
                            else
                            {
                                @interface = null;
                            }
                        }
                        else
                        {
                            enetDevice.DiscoveryDevice.ForceDispose(enetDevice);
                            @interface = null;

                        }
                    }
                    else
                    {
                        // The result is ignored, so DeviceFound is raised even for an interface
                        // type ReplaceDevice leaves unchanged.
                        ReplaceDevice(@interface, enetDevice);
                        LogOnline(@interface, enetDevice);
                        if (!enetDevice.CanUseIp)
                        {
                            Log.WarnFormat("Device configured to a different subnet: {0}", enetDevice.Name);
                        }
                    }
                }
                else
                {
                    var remoteENet1Device = enetDevice as RemoteENet1Device;
                    var remoteENet2DeviceLegacy = enetDevice as RemoteENet2DeviceLegacy;
                    var remoteENet2DeviceSympl = enetDevice as RemoteENet2DeviceSympl;
                    var remoteENet2DeviceSympholight = enetDevice as RemoteENet2DeviceSympholight;
                    var remoteENet2Device = enetDevice as RemoteENet2DeviceRenderEngine;

                    // A remote of a type not checked here leaves @interface null and is neither
                    // stored nor announced.
                    if (remoteENet1Device != null)
                    {
                        @interface = new LiveENet1Interface(_devicesManager, remoteENet1Device);
                    }
                    else if (remoteENet2DeviceLegacy != null)
                    {
                        @interface = new LiveENet2InterfaceLegacy(_devicesManager, remoteENet2DeviceLegacy);
                    }
                    else if (remoteENet2DeviceSympl != null)
                    {
                        @interface = new LiveENet2InterfaceSympl(_devicesManager, remoteENet2DeviceSympl);
                    }
                    else if (remoteENet2DeviceSympholight != null)
                    {
                        @interface = new LiveENet2InterfaceSympholight(_devicesManager, _remoteInstanceManager, remoteENet2DeviceSympholight, false);
                    }
                    else if (remoteENet2Device != null)
                    {
                        @interface = new LiveENet2InterfaceRenderEngine(_devicesManager, remoteENet2Device);
                    }

                    if (@interface != null)
                    {
                        // Entries are added here and not removed anywhere in this class, so a lost
                        // device keeps its interface and can be rebound later.
                        _devices.Add(@interface);
                        LogOnline(@interface, enetDevice);
                    }

                }
            }

            if (@interface != null)
            {
                DeviceFound?.Invoke(this, new ENetDeviceEventArgs(@interface));
            }
        }

        /// <summary>
        /// Searches all ports for another remote of the same device type with usable IP that the
        /// interface represents, and moves the interface to it. If none exists or the rebind is
        /// unsupported, the device is logged offline and DeviceLost is raised outside the lock. If
        /// the current remote already equals the search result, including both being null, nothing
        /// happens.
        /// </summary>
        private void HandleLostDevice(IRemoteENetDevice enetDevice)
        {
            ENetDeviceEventArgs args = null;
            lock (_devicesAccess)
            {
                var @interface = FindManagedDevice(enetDevice);
                if (@interface != null)
                {
                    IRemoteENetDevice remoteDevice = null;
                    // Taken while holding _devicesAccess; any code taking these two locks must use
                    // this order.
                    lock (_portsAccess)
                    {
                        for (int i = 0; i < _ports.Count; i++)
                        {
                            var discoveryManager = _ports[i];
                            // The outer loop stops at the first port that gave a match. Within
                            // that port the inner loop does not break, so the last match there
                            // wins.
                            if (remoteDevice != null)
                            {
                                // Just make sure we don't do anything wrong.
                                break;
                            }
                            IList<IRemoteENetDevice> devices = discoveryManager.Devices;
                            for (int j = 0; j < devices.Count; j++)
                            {
                                var device = devices[j];
                                if (device.DeviceType == @interface.ENetDeviceType &&
                                    device.CanUseIp &&
                                    @interface.Represents(device))
                                {
                                    remoteDevice = device;
                                }
                            }
                        }
                    }
                    if (@interface.Device != remoteDevice)
                    {
                        // ReplaceDevice returns true for a null remote after unbinding, so the
                        // null check is what reports such a case as offline.
                        if (!ReplaceDevice(@interface, remoteDevice) || remoteDevice == null)
                        {
                            Log.Warn(CreateLogEntry(@interface, "is offline"));
                            args = new ENetDeviceEventArgs(@interface);
                        }
                        else
                        {
                            Log.Info(CreateLogEntry(@interface, "is now connected to a different network"));
                        }
                    }
                }
            }
            if (args != null)
            {
                DeviceLost?.Invoke(this, args);
            }

        }

        /// <summary>
        /// Builds two 32-bit values from fixed bytes of the show GUID, with the first listed byte
        /// as the most significant. For example, bytes 13, 1, 9 and 6 holding 0x12, 0x34, 0x56 and
        /// 0x78 give a public value of 0x12345678. The values and the show's save id, timestamp and
        /// name are copied to each target.
        /// </summary>
        private void UpdateDataFromShow(params ENetPortDiscoveryManager[] targets)
        {
            var showGuid = _showFileManager.ShowId.ToByteArray();
            uint lowerPublic = ((uint)showGuid[13] << 24 | (uint)showGuid[1] << 16 | (uint)showGuid[9] << 8 | showGuid[6]);
            uint lowerPrivate = ((uint)showGuid[15] << 24 | (uint)showGuid[4] << 16 | (uint)showGuid[12] << 8 | showGuid[7]);
            for (int i = 0; i < targets.Length; i++)
            {
                var target = targets[i];
                target.SessionPublicKey = lowerPublic;
                target.SessionPrivateKey = lowerPrivate;
                target.ShowSaveId = _showFileManager.ShowSavedId;
                target.ShowTimestamp = _showFileManager.ShowSaveTimestamp;
                target.ShowName = _showFileManager.ShowName;
            }
        }

        /// <summary>
        /// The targets are copied under the lock and updated outside it, so a slow setter cannot
        /// block port access.
        /// </summary>
        private void HandleShowFileManagerShowLoaded(object sender, EventArgs e)
        {
            ENetPortDiscoveryManager[] targets;
            lock (_portsAccess)
            {
                targets = _ports.ToArray();
            }
            UpdateDataFromShow(targets);
        }

        /// <summary>
        /// A save changes only the save id and timestamp; the session values and show name are kept
        /// until the next load.
        /// </summary>
        private void HandleShowFileManagerShowSaved(object sender, EventArgs e)
        {
            lock (_portsAccess)
            {
                for (int i = 0; i < _ports.Count; i++)
                {
                    var portManager = _ports[i];
                    portManager.ShowSaveId = _showFileManager.ShowSavedId;
                    portManager.ShowTimestamp = _showFileManager.ShowSaveTimestamp;

                }
            }
        }
        #endregion

        #region -- Fields --

        /// <summary>
        /// Guarded by _devicesAccess; holds one managed interface per remote device identity.
        /// </summary>
        private readonly List<IManagedENetInterface> _devices = new List<IManagedENetInterface>();
        private readonly object _devicesAccess = new object();
        private readonly ISympholightConfigurationInternal _sympholightConfiguration;
        private readonly SympholightHardwareBase _hardwareBase;
        private readonly IDevicesManager _devicesManager;
        private readonly IShowFileManager _showFileManager;
        private readonly IRemoteInstanceManager _remoteInstanceManager;
        private readonly IEngineCoreInternal _engineCore;
        private readonly IControllerTemperatureProvider _controllerTemperatureProvider;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IPlatformFeatures _platformFeatures;
        /// <summary>
        /// Guarded by _portsAccess; one discovery manager per opened adapter address.
        /// </summary>
        private readonly List<ENetPortDiscoveryManager> _ports = new List<ENetPortDiscoveryManager>();
        private readonly object _portsAccess = new object();
        /// <summary>
        /// Hash of the name template behind _resolvedNameCache.
        /// </summary>
        private int _lastNameHash;
        private string _resolvedNameCache = string.Empty;
        /// <summary>
        /// Tells whether ports are open and the network Changed handler is subscribed.
        /// </summary>
        private bool _enabled;
        /// <summary>
        /// Null means no filtering; see IsFiltered.
        /// </summary>
        private string[] _interfaceFilter;
        private int _connectedControllers;
        private int _controllersInShow;
        private bool _isDisposed;

        #endregion 

    }
}
