/*
 * Tracks local ENet network ports and the remote ENet devices found through them, and turns each
 * device into a managed interface that the rest of the program can use. Enable opens one port per
 * usable IPv4 address on Ethernet and Wi-Fi adapters that are up. Address-change events and
 * InterfaceFilter updates then reconcile those ports against the current adapters. Each port's
 * discovery object raises found and lost events; OnDeviceFound and OnDeviceLost match them to
 * existing managed interfaces, attach or swap the underlying device, and raise DeviceFound or
 * DeviceLost. Show load and save events push the show's identity and save info into every port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Network;
using ENetDeviceType=Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetDeviceType;

namespace A
{
    internal sealed class ENetManager : IENetSympholightDataProvider, IENetManager
    {
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly SympholightHardwareBase _hardwareBase;
        private readonly IDevicesManager _devicesManager;
        private readonly IShowFileManager _showFileManager;
        private readonly IRemoteInstanceManager _remoteInstanceManager;
        private readonly IEngineCoreInternal _engineCore;
        private readonly IControllerTemperatureProvider _temperatureProvider;
        private readonly IInstanceSelectedEventSource _instanceSelectedEventSource;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IPlatformFeatures _platformFeatures;
        /// <summary>
        /// Managed interfaces created from discovered devices, guarded by _devicesLock. Entries are
        /// only added, so a device that is lost keeps its wrapper and can be reattached later.
        /// </summary>
        private readonly List<IManagedENetInterface> _devices=new List<IManagedENetInterface>();
        private readonly object _devicesLock=new object();
        /// <summary>
        /// One discovery object per enabled local port, guarded by _portsLock. Readers that run
        /// long work take a copy under the lock and iterate the copy.
        /// </summary>
        private readonly List<OAM> _ports=new List<OAM>();
        private readonly object _portsLock=new object();
        /// <summary>
        /// Cached result of expanding placeholders in the configured name; _localNameHash holds the
        /// hash of the raw name it was built from.
        /// </summary>
        private string _localName=string.Empty;
        private int _localNameHash;
        private int _connectedControllers;
        private int _controllersInShow;
        /// <summary>
        /// Environment.TickCount value at the last timed recount of controllers, used by
        /// UpdateControllerCountsIfStale.
        /// </summary>
        private int _lastCountUpdate;
        private bool _enabled;
        private string[] _interfaceFilter;
        /// <summary>
        /// Each local IPv4 address with an active ENet port; kept in step with
        /// _configuration.EnabledEnetIpAddresses at every add and clear.
        /// </summary>
        private readonly List<IPAddress> _localIPsWithEnet=new List<IPAddress>();
        private static ILog s_log;
        private static ILog s_errorLog;
        private bool _isMuted;

        public ENetManager(ISympholightConfigurationInternal configuration, SympholightHardwareBase hardwareBase, IDevicesManager devicesManager, IShowFileManager showFileManager,
                   IRemoteInstanceManager remoteInstanceManager, IEngineCoreInternal engineCore, IControllerTemperatureProvider temperatureProvider, IInstanceSelectedEventSource instanceSelectedEventSource, IDateTimeProvider dateTimeProvider,
                   IPlatformFeatures platformFeatures)
        {
            this._configuration=configuration;
            this._hardwareBase=hardwareBase;
            this._devicesManager=devicesManager;
            this._showFileManager=showFileManager;
            this._remoteInstanceManager=remoteInstanceManager;
            this._engineCore=engineCore;
            this._temperatureProvider=temperatureProvider;
            this._instanceSelectedEventSource=instanceSelectedEventSource;
            this._dateTimeProvider = dateTimeProvider;
            this._platformFeatures = platformFeatures;

            // A null name is replaced with the placeholder default, so LocalName and the hash
            // below never see null.
            if (_configuration.Name==null) { _configuration.Name="$ENET_LOCAL_NAME"; }
            // Subtracting one makes the stored hash differ from the name's real hash, so the first
            // read of LocalName always builds _localName instead of returning the empty string.
            _localNameHash=_configuration.Name.GetHashCode()-1;
            _showFileManager.ShowLoaded+=OnShowLoaded;
            _showFileManager.ShowSaved+=OnShowSaved;
            _devicesManager.InterfacesChanged+=OnInterfacesChanged;
            _devicesManager.IsMutedChanged+=OnIsMutedChanged;
        }

        /// <summary>
        /// Any change to the device manager's interface list triggers a full recount at once
        /// instead of waiting for the 30-second refresh.
        /// </summary>
        private void OnInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> args)
        {
            UpdateControllerCounts();
        }

        private void OnIsMutedChanged(object sender, bool isMuted)
        {
            this.IsMuted=isMuted;
            UpdateControllerCounts();
        }

        /// <summary>
        /// Recounts only when more than 30000 ms have passed since lastUpdate. The unchecked
        /// subtraction still gives the right gap when TickCount wraps past int.MaxValue; for
        /// example, a TickCount of 40000 with lastUpdate 5000 gives 35000, which causes a recount.
        /// </summary>
        private void UpdateControllerCountsIfStale(long lastUpdate)
        {
            if (unchecked(Environment.TickCount-(int)lastUpdate)>30000)
            {
                UpdateControllerCounts();
                _lastCountUpdate=Environment.TickCount;
            }
        }

        /// <summary>
        /// Counts controllers that belong to the show (a system device is assigned) and, among
        /// those, the ones whose live device is a connected ENet interface. For example, three
        /// interfaces with system devices, two of which have live ENet devices and one of which is
        /// connected, give 3 in show and 1 connected.
        /// </summary>
        private void UpdateControllerCounts()
        {
            IManagedInterface[] interfaces=_devicesManager.GetInterfaces();
            var inShow = 0;
            var connected = 0;
            for (var i = 0; i<interfaces.Length; ++i)
            {
                if (interfaces[i].SystemDevice!=null)
                {
                    ++inShow;
                    if (interfaces[i].LiveDevice!=null)
                    {
                        var enetInterface=interfaces[i].LiveDevice as IManagedENetInterface;
                        if (enetInterface!=null && enetInterface.IsConnected)
                        {
                            ++connected;
                        }
                    }
                }
            }
            this.ControllersInShow=inShow;
            this.ConnectedControllers=connected;
        }

        /// <summary>
        /// A list of local IP address strings whose ports must not be opened. Setting it while
        /// enabled runs the address reconciliation at once, passing this as the sender.
        /// </summary>
        public string[] InterfaceFilter
        {
            get
            {
                return _interfaceFilter;
            }

            set
            {
                _interfaceFilter=value;
                if (_enabled)
                {
                    OnNetworkAddressChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sum of late datagrams over all open ports, read under _portsLock so the list cannot
        /// change during the loop.
        /// </summary>
        public int LateDatagrams
        {
            get
            {
                var count = 0;
                lock (_portsLock)
                {
                    for (var i = 0; i<_ports.Count; ++i)
                    {
                        var port=_ports[i];
                        count+=port.Port.LateDatagrams;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so callers see later adds and
        /// clears.
        /// </summary>
        public List<IPAddress> LocalIPsWithEnet
        {
            get
            {
                return _localIPsWithEnet;
            }
        }

        bool IENetSympholightDataProvider.AutomaticNodeReplacementMode { get {return _configuration.IsAutomaticNodeReplacementEnabled; } set { _configuration.IsAutomaticNodeReplacementEnabled=value; } }
        ISympholightConfigurationInternal IENetSympholightDataProvider.Configuration { get {return _configuration; } }
        IPlatformFeatures IENetSympholightDataProvider.PlatformFeatures { get {return _platformFeatures; } }
        IDateTimeProvider IENetSympholightDataProvider.DateTimeProvider { get {return _dateTimeProvider; } }

        /// <summary>
        /// Rebuilds the name only when the configured name's hash changes. The $USER_NAME and
        /// $DEVICE_NAME placeholders are replaced with the OS user name and machine name.
        /// </summary>
        string IENetSympholightDataProvider.LocalName
        {
            get
            {
                if (_configuration.Name==null) { _configuration.Name="$ENET_LOCAL_NAME"; }
                var hash = _configuration.Name.GetHashCode();
                if (hash!=_localNameHash)
                {
                    _localName=_configuration.Name.Replace("$USER_NAME", Environment.UserName).Replace("$DEVICE_NAME", Environment.MachineName);
                    _localNameHash=hash;
                }
                return _localName;
            }
        }

        SympholightHardwareBase IENetSympholightDataProvider.HardwareBase
        {
            get
            {
                return _hardwareBase;
            }
        }

        long IENetSympholightDataProvider.EngineStartTime { get {return _engineCore.StartTime; } }
        long IENetSympholightDataProvider.EnginePosition { get {return _engineCore.Position; } }
        /// <summary>
        /// Integer division of 1000000 by the engine's update interval, then truncated to a byte.
        /// For example, an interval of 20000 gives 50. An interval of zero would throw
        /// DivideByZeroException.
        /// </summary>
        byte IENetSympholightDataProvider.EngineFps { get {return (byte) (1000000/_engineCore.UpdateInterval); } }

        public event EventHandler<ENetDeviceEventArgs> DeviceFound;

        /// <summary>
        /// The logger is created on first use and cached in a static field; ErrorLog below resolves
        /// the same logger arguments.
        /// </summary>
        static ILog Log
        {
            get
            {
                return s_log??(s_log=LogManager.GetLogger("TORVEREX.Hardware.ENet", "1DT0BT73BG2560ID"));
            }
        }

        public event EventHandler<ENetDeviceEventArgs> DeviceLost;

        /// <summary>
        /// Reading this count, or ConnectedControllers, may first run a recount if the last timed
        /// one is over 30 seconds old.
        /// </summary>
        public int ControllersInShow
        {
            get
            {
                UpdateControllerCountsIfStale(_lastCountUpdate);
                return _controllersInShow;
            }

            private set
            {
                _controllersInShow=value;
            }
        }

        public int ConnectedControllers
        {
            get
            {
                UpdateControllerCountsIfStale(_lastCountUpdate);
                return _connectedControllers;
            }

            private set
            {
                _connectedControllers=value;
            }
        }

        static ILog ErrorLog
        {
            get
            {
                return s_errorLog??(s_errorLog=LogManager.GetLogger("TORVEREX.Hardware.ENet", "1DT0BT73BG2560ID"));
            }
        }

        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }

            private set
            {
                _isMuted=value;
            }
        }

        /// <summary>
        /// Opens ports for every usable address and then subscribes to address changes. A second
        /// call while enabled does nothing.
        /// </summary>
        public void Enable()
        {
            if (_enabled)
            {
                return;
            }

            // Only Ethernet and Wi-Fi adapters whose status is Up are used, and only their IPv4
            // addresses that InterfaceFilter does not exclude.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().ToList();
            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType==NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType==NetworkInterfaceType.Wireless80211)  // we only care about ethernet and wifi
                {
                    if (networkInterface.OperationalStatus==OperationalStatus.Up)
                    {
                        var ipv4Info = ENetPort.GetIPv4Info(networkInterface);
                        IList<Tuple<IPAddress, IPAddress>> addresses=new List<Tuple<IPAddress, IPAddress>>();
                        var physicalAddress=networkInterface.GetPhysicalAddress();
                        for (var i = 0; i<ipv4Info.Count; i++)
                        {
                            var info=ipv4Info[i];
                            if (!IsFiltered(info.Item1))
                            {
                                addresses.Add(info);
                            }
                        }

                        var subnets=new List<long>();
                        for (var i = 0; i<addresses.Count; ++i)
                        {
                            var address=addresses[i];
                            var isPrimary=true;
                            for (var j = 0; j<addresses.Count; j++)
                            {
                                var other=addresses[j];
                                if (address.Equals(other))
                                {
                                    continue;
                                }

                                if (Equals(address.Item2, other.Item2)==false)
                                {
                                    continue;
                                }

                                if (ENetPort.SubnetEquals(address.Item1, other.Item1, address.Item2)==false)
                                {
                                    continue;
                                }

                                // IPAddress.Address gives the IPv4 value as a long, so the AND
                                // with the mask yields the network part used as the subnet key.
                                long subnet=address.Item1.Address&address.Item2.Address;
                                if (subnets.Contains(subnet))
                                {
                                    isPrimary=false;
                                    break;
                                }

                                subnets.Add(subnet);
                                break;
                            }

                            // The address is recorded as ENet-enabled only if its port actually
                            // opened; a failed bind is logged in AddPort and skipped here.
                            if (AddPort("Adding ENet "+networkInterface.Name+" ("+networkInterface.Description+") interface", physicalAddress, address.Item1, address.Item2, isPrimary))
                            {
                                LocalIPsWithEnet.Add(address.Item1);
                                _configuration.EnabledEnetIpAddresses.Add(address.Item1.ToString());
                            }
                        }
                    }
                }
            }
            // Subscribing only after the initial ports exist means a change event cannot race with
            // the first scan.
            ExtendedNetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            this._enabled=true;
            return;
        }

        /// <summary>
        /// Unsubscribes first so no reconciliation runs during teardown. It then takes and clears
        /// the port list under the lock, and shuts each port down outside the lock.
        /// </summary>
        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }
            ExtendedNetworkChange.NetworkAddressChanged-=OnNetworkAddressChanged;
            List<OAM> ports;
            lock (_portsLock)
            {
                ports=new List<OAM>(_ports);
                _ports.Clear();
            }
            for (var i = 0; i<ports.Count; ++i)
            {
                var port=ports[i];
                port.M();
                port.Port.Disable();
            }

            LocalIPsWithEnet.Clear();
            _configuration.EnabledEnetIpAddresses.Clear();
            _enabled=false;
        }

        public uint GetLocalPerformanceIndex()
        {
            return _platformFeatures.GetPerformanceIndex();
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate it while devices are being
        /// added.
        /// </summary>
        public IManagedENetInterface[] GetDeviceArray()
        {
            lock (_devicesLock)
            {
                return _devices.ToArray();
            }
        }

        /// <summary>
        /// Sends the message to each port's device broadcast target while holding _portsLock, so
        /// ports cannot be added or removed mid-send.
        /// </summary>
        internal void Broadcast(IENet2Message message)
        {
            lock (_portsLock)
            {
                for (var i = 0; i<_ports.Count; ++i)
                {
                    var port=_ports[i];
                    port.Port.SendMessage(message, port.Port.DeviceBroadcast, 0, 0, 1);
                }
            }
        }

        private static string DescribeDevice(IManagedENetInterface device, string route)
        {
            return ENetDeviceNames.GetDeviceTypeName(device)+" "+((ILiveDevice) device).Name+" (id"+((ILiveDevice) device).GetIdentifierString()+") via "+route;
        }

        /// <summary>
        /// A device reached over IP is logged as info; one that cannot use IP is logged as an
        /// error, with its address in the text.
        /// </summary>
        private static void LogDeviceRoute(IManagedENetInterface device, IRemoteENetDevice remote)
        {
            if (remote.CanUseIp)
            {
                Log.Info(DescribeDevice(device, string.Format("network port {0}", remote.IpAddress)));
            }
            else
            {
                Log.Error(DescribeDevice(device, string.Format("unknown port to {0} referenced by a device with known node id", remote.IpAddress)));
            }
        }

        /// <summary>
        /// Excluded addresses are matched by exact string form of the address, as
        /// IPAddress.ToString produces it.
        /// </summary>
        private bool IsFiltered(IPAddress address)
        {
            if (_interfaceFilter==null)
            {
                return false;
            }

            return _interfaceFilter.Contains(address.ToString());
        }

        /// <summary>
        /// Returns the first managed interface that reports it represents the remote device, or
        /// null. Callers already hold _devicesLock; the lock is re-entrant, so taking it again here
        /// is allowed.
        /// </summary>
        private IManagedENetInterface FindManagedInterface(IRemoteENetDevice remote)
        {
            lock (_devicesLock)
            {
                for (var i = 0; i<_devices.Count; ++i)
                {
                    var device=_devices[i];
                    if (device.Represents(remote))
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reconciles open ports with the adapters that are now up. A port is kept only when an
        /// address has the same MAC, IP and subnet mask as that port. Addresses without a match are
        /// queued for opening, and ports with no matching address are closed.
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs args)
        {
            var upInterfaces=new List<NetworkInterface>();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.NetworkInterfaceType==NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType==NetworkInterfaceType.Wireless80211)
                {
                    if (networkInterface.OperationalStatus==OperationalStatus.Up)
                    {
                        upInterfaces.Add(networkInterface);
                    }
                }
            }

            List<OAM> existing;
            lock (_portsLock)
            {
                existing=new List<OAM>(_ports);
            }
            var kept=new List<OAM>();
            // Starts by marking every port for removal; each port that matches a current address
            // is taken off this list in the loop below.
            var removed=new List<OAM>(_ports);
            var toAdd=new List<Tuple<string, PhysicalAddress, IPAddress, IPAddress>>();
            for (var i = 0; i<upInterfaces.Count; ++i)
            {
                var networkInterface=upInterfaces[i];
                var ipv4Info=ENetPort.GetIPv4Info(networkInterface);
                var physicalAddress=networkInterface.GetPhysicalAddress();
                for (var j = 0; j<ipv4Info.Count; ++j)
                {
                    var info=ipv4Info[j];
                    OAM match=null;
                    if (IsFiltered(info.Item1))
                    {
                        continue;
                    }
                    for (var k = 0; k<existing.Count; ++k)
                    {
                        var port=existing[k];
                        if (!port.Port.PhysicalAddress.Equals(physicalAddress))
                        {
                            continue;
                        }
                        if (!info.Item1.Equals(port.Port.IpAddress))
                        {
                            continue;
                        }
                        if (!info.Item2.Equals(port.Port.SubnetMask))
                        {
                            continue;
                        }
                        match=port;
                        removed.Remove(port);
                        break;
                    }
                    if (match!=null)
                    {
                        kept.Add(match);
                    }
                    else
                    {
                        toAdd.Add(new Tuple<string, PhysicalAddress, IPAddress, IPAddress>("Adding ENet "+networkInterface.Name+" ("+networkInterface.Description+") interface", physicalAddress, info.Item1, info.Item2));
                    }
                }
            }

            // The port and address lists are rebuilt from only the kept ports before new ones are
            // opened. That way the primary check below compares new addresses against addresses
            // that are still live.
            lock (_portsLock)
            {
                _ports.Clear();
                LocalIPsWithEnet.Clear();
                _configuration.EnabledEnetIpAddresses.Clear();
                _ports.AddRange(kept);
                LocalIPsWithEnet.AddRange(_ports.Select(port => port.Port.IpAddress));
                _configuration.EnabledEnetIpAddresses.AddRange(_ports.Select(port => port.Port.IpAddress.ToString()));
            }
            foreach (var port in removed)
            {
                port.M();
                port.Port.Disable();
                // Only the log text differs by caller: an InterfaceFilter change passes this as
                // sender, and a system address event passes something else.
                if (!ReferenceEquals(sender, this))
                {
                    Log.InfoFormat("Removing ENet interface because local IP address {0} was lost in address refresh (port {1})", port.Port.IpAddress, 31772);
                }
                else
                {
                    Log.InfoFormat("Removing ENet interface because local IP address {0} was lost (port {1})", port.Port.IpAddress, 31772);
                }
            }

            // A new address is primary unless an already-enabled local IP falls in its subnet
            // under the new address's own mask. Because successful adds are appended to
            // LocalIPsWithEnet, the second of two new addresses on one subnet becomes non-primary.
            for (var i = 0; i<toAdd.Count; ++i)
            {
                var isPrimary=true;
                var entry=toAdd[i];
                foreach (var localIp in LocalIPsWithEnet)
                {
                    if (!ENetPort.SubnetEquals(localIp, entry.Item3, entry.Item4))
                    {
                        continue;
                    }
                    isPrimary=false;
                    break;
                }
                if (AddPort(entry.Item1, entry.Item2, entry.Item3, entry.Item4, isPrimary))
                {
                    LocalIPsWithEnet.Add(entry.Item3);
                    _configuration.EnabledEnetIpAddresses.Add(entry.Item3.ToString());
                }
            }
        }

        /// <summary>
        /// Opens a port and returns false without creating a discovery object if it fails to
        /// enable. On success, the port's discovery object is created and given the current show
        /// info before it enters the port list. Devices it already knows about are then reported as
        /// found, outside the lock.
        /// </summary>
        private bool AddPort(string description, PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress subnetMask, bool isPrimary)
        {
            var port=new ENetPort(description, physicalAddress, ipAddress, subnetMask);
            port.Enable();
            if (port.Enabled)
            {
                Log.InfoFormat("Added ENet interface to local IP address {0} (port {1}, {2})", port.IpAddress, 31772, description);
            }
            else
            {
                ErrorLog.ErrorFormat("Failed to add ENet interface to local IP address {0} (port {1}, {2})\nAnother application may already be using this port.", port.IpAddress, 31772, description);
                return false;
            }

            // The running assembly's version is narrowed into the local version number: major and
            // minor to a byte, build to a ushort. Version 3.2.1500 becomes 3, 2, 1500; values too
            // large for those types wrap.
            var version=System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var discovery=new OAM(port, isPrimary, new VersionNo((byte) version.Major, (byte) version.Minor, (ushort) version.Build), new VersionNo(1, 0, 0), this,
            _temperatureProvider, _instanceSelectedEventSource, ENetDeviceType.SMASHER);
            // The handler is attached before the object is stored and E is called, so events
            // raised from then on reach OnDiscoveryEvent.
            discovery.OnEvent+=OnDiscoveryEvent;
            ApplyShowInfo(discovery);
            lock (_portsLock)
            {
                _ports.Add(discovery);
                discovery.E();
            }
            foreach (var device in discovery.Devices)
            {
                OnDeviceFound(device);
            }
            return true;
        }

        /// <summary>
        /// Sends discovery events to the found and lost handlers; any other event kind is ignored.
        /// </summary>
        private void OnDiscoveryEvent(object sender, ENetPortDiscoveryEventArgs args)
        {
            switch (args.Event)
            {
                case ENetDiscoveryEvent.DeviceFound:
                {
                    OnDeviceFound(args.Device);
                    return;
                }

                case ENetDiscoveryEvent.DeviceLost:
                {
                    OnDeviceLost(args.Device);
                    return;
                }
            }
        }

        /// <summary>
        /// Swaps the device under a managed interface according to its concrete type. If the remote
        /// device has the type that interface expects, the current device is force-disposed and the
        /// remote is attached. Otherwise, including when remote is null, the interface is detached
        /// and then the current device is disposed. Returns true for the four handled interface
        /// types whatever the remote is, and false for any other interface type, which is left
        /// untouched.
        /// </summary>
        private static bool TryReplaceDevice(IManagedENetInterface managed, IRemoteENetDevice remote)
        {
            var current=managed.Device;
            var enet1Interface=managed as QAM;
            if (enet1Interface!=null)
            {
                var device=remote as RemoteENet1Device;
                if (device!=null)
                {
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    enet1Interface.EM(device);
                    return true;
                }
                else
                {
                    enet1Interface.EM(null);
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    return true;
                }
            }
            var legacyInterface=managed as AAM;
            if (legacyInterface!=null)
            {
                var device=remote as RemoteENet2DeviceLegacy;
                if (device!=null)
                {
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    legacyInterface.SetDevice(device);
                    return true;
                }
                else
                {
                    legacyInterface.SetDevice(null);
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    return true;
                }
            }
            var symplInterface=managed as CAM;
            if (symplInterface!=null)
            {
                var device=remote as RemoteENet2DeviceSympl;
                if (device!=null)
                {
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    symplInterface.EM(device);
                    return true;
                }
                else
                {
                    symplInterface.EM(null);
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    return true;
                }
            }
            var remoteInstanceInterface=managed as VAM;
            if (remoteInstanceInterface!=null)
            {
                var device=remote as HAM;
                if (device!=null)
                {
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    remoteInstanceInterface.SetDevice(device);
                    return true;
                }
                else
                {
                    remoteInstanceInterface.SetDevice(null);
                    if (current!=null)
                    {
                        current.DiscoveryDevice.ForceDispose(current);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves a newly found remote device against the known managed interfaces, and raises
        /// DeviceFound only when a managed interface gains or changes its device. Handlers run
        /// after _devicesLock is released.
        /// </summary>
        private void OnDeviceFound(IRemoteENetDevice remote)
        {
            IManagedENetInterface managed;
            lock (_devicesLock)
            {
                managed=FindManagedInterface(remote);
                if (managed!=null)
                {
                    var current=managed.Device;
                    if (current!=null)
                    {
                        // A routable device already attached is never replaced by a route that
                        // cannot use IP. The new route is disposed and no event is raised.
                        if (current.CanUseIp &&!remote.CanUseIp)
                        {
                            remote.DiscoveryDevice.ForceDispose(remote);
                            managed=null;
                        }
                        else
                        {
                            // For a second route to a device of type HAM, the duplicate is logged
                            // and passed to the existing interface as a secondary route, and the
                            // current route is kept.
                            if (remote is HAM)
                            {
                                Log.InfoFormat("Ignoring duplicate ENet route to {0} from Sympholight {1} (already connected on Sympholight {2})",
                                             current.Name,
                                             remote.DiscoveryDevice.Port.NetworkDescription,
                                             remote.IpAddress);
                                if (managed is VAM)
                                {
                                    ((VAM) managed).NotifySecondaryRoute((HAM) remote);
                                }
                                managed=null;
                            }
                            else
                            {
                                // Other duplicates replace the current device only when its
                                // connection is flagged unreliable; a reliable current route wins,
                                // and the newcomer is disposed.
                                if (current.ConnectionUnreliable)
                                {
                                    if (TryReplaceDevice(managed, remote))
                                    {
                                        if (!remote.CanUseIp)
                                        {
                                            Log.WarnFormat("Unroutable duplicate ENet server at {0} encountered", remote.Name);
                                        }
                                        Log.InfoFormat("Switching ENet usage to route to {0} from Sympholight {1} to route from Sympholight {2}",
                                                     current.Name,
                                                     current.DiscoveryDevice.Port.NetworkDescription,
                                                     remote.DiscoveryDevice.Port.NetworkDescription);
                                    }
                                    else
                                    {
                                        managed=null;
                                    }
                                }
                                else
                                {
                                    remote.DiscoveryDevice.ForceDispose(remote);
                                    managed=null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A known interface with no device attached simply takes the new one and
                        // is reported as found again.
                        TryReplaceDevice(managed, remote);
                        LogDeviceRoute(managed, remote);
                        if (!remote.CanUseIp)
                        {
                            Log.WarnFormat("Unroutable duplicate ENet server at {0} encountered", remote.Name);
                        }
                    }
                }
                else
                {
                    // An unknown device gets a wrapper chosen by its concrete type. A type not
                    // listed here leaves managed null, so it is neither stored nor reported.
                    if (remote is RemoteENet1Device)
                    {
                        managed=new QAM(_devicesManager, (RemoteENet1Device) remote);
                    }
                    else
                    {
                        if (remote is RemoteENet2DeviceLegacy)
                        {
                            managed=new AAM(_devicesManager, (RemoteENet2DeviceLegacy) remote);
                        }
                        else
                        {
                            if (remote is RemoteENet2DeviceSympl)
                            {
                                managed=new CAM(_devicesManager, (RemoteENet2DeviceSympl) remote);
                            }
                            else
                            {
                                if (remote is HAM)
                                {
                                    managed=new VAM(_devicesManager, _remoteInstanceManager, (HAM) remote, false);
                                }
                                else
                                {
                                    if (remote is RemoteENet2DeviceRenderEngine)
                                    {
                                        managed=new IAM(_devicesManager, (RemoteENet2DeviceRenderEngine) remote);
                                    }
                                }
                            }
                        }
                    }
                    if (managed!=null)
                    {
                        this._devices.Add(managed);
                        LogDeviceRoute(managed, remote);
                    }
                }
            }

            if (managed!=null)
            {
                DeviceFound?.Invoke(this, new ENetDeviceEventArgs(managed));
            }
        }

        /// <summary>
        /// When a device is lost, it searches every port for another routable device of the same
        /// type that the managed interface represents. If it finds one, the interface moves to it;
        /// otherwise the interface is detached and DeviceLost is raised after the locks are
        /// released. _portsLock is taken inside _devicesLock here.
        /// </summary>
        private void OnDeviceLost(IRemoteENetDevice remote)
        {
            ENetDeviceEventArgs args=null;
            lock (_devicesLock)
            {
                var managed=FindManagedInterface(remote);
                if (managed==null)
                {
                    return;
                }

                IRemoteENetDevice replacement=null;
                lock (_portsLock)
                {
                    for (var i = 0; i<_ports.Count; ++i)
                    {
                        var port=_ports[i];

                        // The outer loop stops at the first port that produced a match. Within
                        // that port the inner loop does not break, so the last match on it is
                        // used.
                        if (replacement!=null)
                        {
                            break;
                        }

                        var devices=port.Devices;
                        for (var j = 0; j<devices.Count; ++j)
                        {
                            var device=devices[j];
                            if (device.DeviceType!=managed.ENetDeviceType)
                            {
                                continue;
                            }

                            if (device.CanUseIp==false)
                            {
                                continue;
                            }

                            if (managed.Represents(device)==false)
                            {
                                continue;
                            }

                            replacement=device;
                        }
                    }
                }
                // Nothing happens when the interface already holds the chosen device. With no
                // replacement, TryReplaceDevice detaches the interface, and the null check below
                // ensures the loss is still reported.
                if (managed.Device!=replacement)
                {
                    if (!(TryReplaceDevice(managed, replacement) && replacement!=null))
                    {
                        Log.Warn(DescribeDevice(managed, "a removed network interface"));
                        args=new ENetDeviceEventArgs(managed);
                    }
                    else
                    {
                        Log.Info(DescribeDevice(managed, "a device type and name match present on a different network interface"));
                    }
                }
            }

            if (args!=null)
            {
                DeviceLost?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Builds two 32-bit session keys from fixed bytes of the show's GUID byte array, high byte
        /// first. The public key takes bytes 13, 1, 9 and 6, and the private key takes bytes 15, 4,
        /// 12 and 7. These keys, the save id, timestamp and show name are then copied to each given
        /// port. The params signature lets AddPort pass a single new port.
        /// </summary>
        private void ApplyShowInfo(params OAM[] ports)
        {
            var showId=_showFileManager.ShowId.ToByteArray();
            var publicKey=(((uint) showId[13])<<24)|(((uint) showId[1])<<16)|(((uint) showId[9])<<8)|((uint) showId[6]);
            var privateKey=(((uint) showId[15])<<24)|(((uint) showId[4])<<16)|(((uint) showId[12])<<8)|((uint) showId[7]);

            for (var i = 0; i<ports.Length; i++)
            {
                var port=ports[i];
                port.SessionPublicKey=publicKey;
                port.SessionPrivateKey=privateKey;
                port.ShowSaveId=_showFileManager.ShowSavedId;
                port.ShowTimestamp=_showFileManager.ShowSaveTimestamp;
                port.ShowName=_showFileManager.ShowName;
            }
        }

        /// <summary>
        /// Copies the port list under the lock and applies the show info outside it, so the show
        /// manager is not read while holding _portsLock.
        /// </summary>
        private void OnShowLoaded(object sender, EventArgs args)
        {
            OAM[] ports; lock (_portsLock) {ports = _ports.ToArray();}
            ApplyShowInfo(ports);
        }

        /// <summary>
        /// A save changes only the save id and timestamp, so the session keys and show name already
        /// on the ports are left as they were.
        /// </summary>
        private void OnShowSaved(object sender, EventArgs args)
        {
            lock (_portsLock)
            {
                for (var i = 0; i<_ports.Count; ++i)
                {
                    var port=_ports[i];
                    port.ShowSaveId=_showFileManager.ShowSavedId;
                    port.ShowTimestamp=_showFileManager.ShowSaveTimestamp;
                }
            }
        }
    }
}
