/*
 * Tracks ENet network ports and the remote controllers found through them, and feeds the rest of
 * the application with device and show data. Enable opens one discovery port (a KPY wrapping an
 * ENetPort) for each IPv4 address that is not filtered out. OnNetworkChanged later reconciles that
 * port set against the current adapters. Discovery events from each port flow through
 * OnDeviceFound and OnDeviceLost, which keep a list of managed interfaces matched to the best
 * remote route and raise DeviceFound and DeviceLost. Show load and save events push show identity
 * into every port, and device-manager events keep the cached controller counts current.
 */
using Autofac;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts;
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
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;

namespace A
{
  /// <summary>
  /// Two locks guard shared state: managedInterfacesLock for the managed interface list, and
  /// discoveryPortsLock for the port list. OnDeviceLost takes the port lock while it already holds
  /// the interface lock. The class also serves itself to each port as its
  /// IENetSympholightDataProvider.
  /// </summary>
  internal sealed class ENetManager : IENetSympholightDataProvider, IENetManager, IDisposable
  {
    private static ILog mainLog;
    private static ILog errorLog;
    private readonly ISympholightConfigurationInternal configuration;
    private readonly SympholightHardwareBase hardwareBase;
    private readonly IDevicesManager devicesManager;
    private readonly IShowFileManager showFileManager;
    private readonly IRemoteInstanceManager remoteInstanceManager;
    private readonly IEngineCoreInternal engineCore;
    private readonly IControllerTemperatureProvider temperatureProvider;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly IPlatformFeatures platformFeatures;
    /// <summary>
    /// One entry per remote controller seen. OnDeviceFound adds entries and nothing in this class
    /// removes them, so a lost device keeps its managed interface with a cleared device.
    /// </summary>
    private readonly List<IManagedENetInterface> managedInterfaces = new List<IManagedENetInterface>();
    private readonly object managedInterfacesLock = new object();
    /// <summary>
    /// Live discovery ports. Enable, EnablePort, OnNetworkChanged and Disable replace or clear this
    /// list, and LocalIPsWithEnet and configuration.EnabledEnetIpAddresses are kept in step with
    /// it.
    /// </summary>
    private readonly List<KPY> discoveryPorts = new List<KPY>();
    private readonly object discoveryPortsLock = new object();
    /// <summary>
    /// Cached display name with placeholders already substituted; localNameHash records which
    /// configuration name it was built from.
    /// </summary>
    private string localName = string.Empty;
    private int localNameHash;
    private bool enabled;
    /// <summary>
    /// Addresses listed here are excluded from port creation (see IsFiltered); null means no
    /// address is excluded.
    /// </summary>
    private string[] interfaceFilter;
    private readonly List<IPAddress> localIPsWithEnet = new List<IPAddress>();
    private bool disposed;
    private int connectedControllers;
    private int controllersInShow;
    /// <summary>
    /// Environment.TickCount value of the last stale-driven refresh. It starts at 0, so the first
    /// getter call refreshes once the system tick count passes 30000.
    /// </summary>
    private int lastCountTick;
    private bool isMuted;

    private static ILog Log => mainLog ?? (mainLog = LogManager.GetLogger("MainRepository", "ENetManager"));

    private static ILog ErrorLog => errorLog ?? (errorLog = LogManager.GetLogger("ErrorRepository", "ENetManager"));

    bool IENetSympholightDataProvider.AutomaticNodeReplacementMode
    {
      get => this.configuration.IsAutomaticNodeReplacementEnabled;
      set => this.configuration.IsAutomaticNodeReplacementEnabled = value;
    }

    ISympholightConfigurationInternal IENetSympholightDataProvider.Configuration => this.configuration;

    IPlatformFeatures IENetSympholightDataProvider.PlatformFeatures => this.platformFeatures;

    IDateTimeProvider IENetSympholightDataProvider.DateTimeProvider => this.dateTimeProvider;

    /// <summary>
    /// Rebuilds the cached name only when the configured name's hash code changes, substituting the
    /// {username} and {computername} placeholders. For example, a name of "{computername} Director"
    /// becomes the machine name followed by " Director".
    /// </summary>
    string IENetSympholightDataProvider.LocalName
    {
      get
      {
        if (this.configuration.Name == null)
          this.configuration.Name = "TORVEREX Sympholight Director";
        int hashCode = this.configuration.Name.GetHashCode();
        if (hashCode != this.localNameHash)
        {
          this.localName = this.configuration.Name.Replace("{username}", Environment.UserName).Replace("{computername}", Environment.MachineName);
          this.localNameHash = hashCode;
        }
        return this.localName;
      }
    }

    SympholightHardwareBase IENetSympholightDataProvider.HardwareBase => this.hardwareBase;

    long IENetSympholightDataProvider.EngineStartTime => this.engineCore.StartTime;

    long IENetSympholightDataProvider.EnginePosition => this.engineCore.Position;

    /// <summary>
    /// Truncating division followed by a byte cast. An UpdateInterval of 40000 gives 25, while 1000
    /// gives 1000, which wraps to 232 in a byte. An interval of 0 throws DivideByZeroException.
    /// </summary>
    byte IENetSympholightDataProvider.EngineFps => (byte) (1000000L / this.engineCore.UpdateInterval);

    public bool IsMuted
    {
      get => this.isMuted;
      private set => this.isMuted = value;
    }

    public event EventHandler<ENetDeviceEventArgs> DeviceFound;

    public event EventHandler<ENetDeviceEventArgs> DeviceLost;

    /// <summary>
    /// Values are updated by the device-manager events and otherwise recomputed at most every 30
    /// seconds when read.
    /// </summary>
    public int ControllersInShow
    {
      get
      {
        this.RefreshCountsIfStale((long) this.lastCountTick);
        return this.controllersInShow;
      }
      private set => this.controllersInShow = value;
    }

    public int ConnectedControllers
    {
      get
      {
        this.RefreshCountsIfStale((long) this.lastCountTick);
        return this.connectedControllers;
      }
      private set => this.connectedControllers = value;
    }

    public ENetManager(
      ISympholightConfigurationInternal configuration,
      SympholightHardwareBase hardwareBase,
      IDevicesManager devicesManager,
      IShowFileManager showFileManager,
      IRemoteInstanceManager remoteInstanceManager,
      IEngineCoreInternal engineCore,
      IControllerTemperatureProvider temperatureProvider,
      IDateTimeProvider dateTimeProvider,
      IPlatformFeatures platformFeatures)
    {
      this.configuration = configuration;
      this.hardwareBase = hardwareBase;
      this.devicesManager = devicesManager;
      this.showFileManager = showFileManager;
      this.remoteInstanceManager = remoteInstanceManager;
      this.engineCore = engineCore;
      this.temperatureProvider = temperatureProvider;
      this.dateTimeProvider = dateTimeProvider;
      this.platformFeatures = platformFeatures;
      // The default name is written back into the configuration so both the constructor and
      // LocalName always see a non-null name.
      if (this.configuration.Name == null)
        this.configuration.Name = "TORVEREX Sympholight Director";
      // Offsetting the stored hash by one guarantees a mismatch, so the first LocalName read
      // builds the cached string.
      this.localNameHash = this.configuration.Name.GetHashCode() - 1;
      this.showFileManager.ShowLoaded += new EventHandler(this.OnShowLoaded);
      this.showFileManager.ShowSaved += new EventHandler(this.OnShowSaved);
      this.devicesManager.InterfacesChanged += new EventHandler<ListChangedEventArgs<IManagedDevice>>(this.OnInterfacesChanged);
      this.devicesManager.IsMutedChanged += new EventHandler<bool>(this.OnIsMutedChanged);
    }

    public void Dispose()
    {
      // The disposed flag makes repeated calls do nothing; the only work done is the static
      // RemoteENetDevice cleanup.
      if (this.disposed)
        return;
      RemoteENetDevice.StaticDispose();
      this.disposed = true;
    }

    private void OnInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> e) => this.UpdateControllerCounts();

    /// <summary>
    /// The muted flag is stored before recounting, matching the order the device manager reports it
    /// in.
    /// </summary>
    private void OnIsMutedChanged(object sender, bool muted)
    {
      this.IsMuted = muted;
      this.UpdateControllerCounts();
    }

    /// <summary>
    /// Callers pass the current lastCountTick, so staleness is always measured from the last
    /// refresh made here. Event-driven recounts do not move this tick.
    /// </summary>
    private void RefreshCountsIfStale(long lastTick)
    {
      // Counts are refreshed at most once every 30000 ms, measured with Environment.TickCount. A
      // getter read at 100000 with a last tick of 75000 returns the cached values, because 100000
      // - 75000 = 25000 is not above 30000; the int difference stays right across the wrap.
      if (unchecked(Environment.TickCount - (int) lastTick) <= 30000)
        return;
      this.UpdateControllerCounts();
      // The tick is taken after the recount, so the next 30-second window starts when this refresh
      // finished.
      this.lastCountTick = Environment.TickCount;
    }

    /// <summary>
    /// Counts every interface that has a SystemDevice as in the show, and counts it as connected as
    /// well only if its live device is a connected IManagedENetInterface. Example: with three
    /// interfaces, two of which have a SystemDevice, and one of those two live and connected, the
    /// result is 2 in show and 1 connected.
    /// </summary>
    private void UpdateControllerCounts()
    {
      IManagedInterface[] interfaces = this.devicesManager.GetInterfaces();
      int inShow = 0;
      int connected = 0;
      for (int index = 0; index < interfaces.Length; ++index)
      {
        if (interfaces[index].SystemDevice != null)
        {
          ++inShow;
          if (interfaces[index].LiveDevice != null && interfaces[index].LiveDevice is IManagedENetInterface liveDevice && liveDevice.IsConnected)
            ++connected;
        }
      }
      this.ControllersInShow = inShow;
      this.ConnectedControllers = connected;
    }

    public string[] InterfaceFilter
    {
      get => this.interfaceFilter;
      set
      {
        // Setting the filter while enabled reconciles ports at once, passing this as sender so
        // removals are logged as IP address changes; while disabled the filter only takes effect
        // on the next Enable.
        this.interfaceFilter = value;
        if (!this.enabled)
          return;
        this.OnNetworkChanged((object) this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Sums the late-datagram counters of all current ports under the port lock, so a port cannot
    /// be removed mid-sum.
    /// </summary>
    public int LateDatagrams
    {
      get
      {
        int lateDatagrams = 0;
        lock (this.discoveryPortsLock)
        {
          for (int index = 0; index < this.discoveryPorts.Count; ++index)
          {
            KPY kpy = this.discoveryPorts[index];
            lateDatagrams += kpy.Port.LateDatagrams;
          }
        }
        return lateDatagrams;
      }
    }

    public List<IPAddress> LocalIPsWithEnet => this.localIPsWithEnet;

    /// <summary>
    /// Does nothing if already enabled. Network change notifications are subscribed only after the
    /// initial ports exist.
    /// </summary>
    public void Enable()
    {
      if (this.enabled)
        return;
      foreach (AdapterInfo adapter in NetworkInfo.Adapters)
      {
        // Unfiltered IPv4 address and mask pairs of this adapter.
        IList<(IPAddress, IPAddress)> candidateAddresses = (IList<(IPAddress, IPAddress)>) new List<(IPAddress, IPAddress)>();
        foreach ((IPAddress, IPAddress) ipv4Address in adapter.Ipv4Addresses)
        {
          if (!this.IsFiltered(ipv4Address.Item1))
            candidateAddresses.Add(ipv4Address);
        }
        // Holds the subnet keys already given a primary port. It is rebuilt per adapter, so the
        // same subnet on two adapters can have a primary port on each here.
        List<long> usedSubnets = new List<long>();
        foreach ((IPAddress, IPAddress) address in (IEnumerable<(IPAddress, IPAddress)>) candidateAddresses)
        {
          bool primaryOnSubnet = true;
          foreach ((IPAddress, IPAddress) other in (IEnumerable<(IPAddress, IPAddress)>) candidateAddresses)
          {
            // Only the first matching peer is examined; the loop breaks after it whether or not
            // the subnet was new.
            if (!address.Equals(other) && object.Equals((object) address.Item2, (object) other.Item2) && ENetPort.SubnetEquals(address.Item1, other.Item1, address.Item2))
            {
              // For IPv4, IPAddress.Address is the 32-bit address as a long, so masking yields a
              // key shared by every address in the subnet.
              long subnet = address.Item1.Address & address.Item2.Address;
              if (usedSubnets.Contains(subnet))
              {
                primaryOnSubnet = false;
                break;
              }
              usedSubnets.Add(subnet);
              break;
            }
          }
          // Only ports that actually enabled are recorded in the local IP list and the
          // configuration.
          if (this.EnablePort("adapter " + adapter.Name + " (" + adapter.NetworkInterface.Description + ")", adapter.MacAddress, address.Item1, address.Item2, primaryOnSubnet))
          {
            this.LocalIPsWithEnet.Add(address.Item1);
            this.configuration.EnabledEnetIpAddresses.Add(address.Item1.ToString());
          }
        }
      }
      NetworkInfo.Changed += new EventHandler(this.OnNetworkChanged);
      this.enabled = true;
    }

    public void Disable()
    {
      if (!this.enabled)
        return;
      // Removing with a new delegate works because delegate equality compares target and method.
      NetworkInfo.Changed -= new EventHandler(this.OnNetworkChanged);
      List<KPY> ports;
      // The list is copied and cleared under the lock, and the ports are shut down outside it, so
      // no lock is held during the calls on each port.
      lock (this.discoveryPortsLock)
      {
        ports = new List<KPY>((IEnumerable<KPY>) this.discoveryPorts);
        this.discoveryPorts.Clear();
      }
      foreach (KPY kpy in ports)
      {
        kpy.D();
        kpy.Port.Disable();
      }
      this.LocalIPsWithEnet.Clear();
      this.configuration.EnabledEnetIpAddresses.Clear();
      this.enabled = false;
    }

    public uint GetLocalPerformanceIndex() => this.platformFeatures.GetPerformanceIndex();

    /// <summary>
    /// Returns a snapshot, so callers can iterate while discovery adds interfaces.
    /// </summary>
    public IManagedENetInterface[] GetDeviceArray()
    {
      lock (this.managedInterfacesLock)
        return this.managedInterfaces.ToArray();
    }

    /// <summary>
    /// Sends the message to each port's device broadcast address while holding the port lock, so
    /// the set of ports cannot change during the send.
    /// </summary>
    internal void BroadcastMessage(IENet2Message message)
    {
      lock (this.discoveryPortsLock)
      {
        for (int index = 0; index < this.discoveryPorts.Count; ++index)
        {
          KPY kpy = this.discoveryPorts[index];
          kpy.Port.SendMessage(message, kpy.Port.DeviceBroadcast, 0U, (ushort) 0, (ushort) 1);
        }
      }
    }

    private static string DescribeDevice(IManagedENetInterface managedInterface, string text)
    {
      return ENetDeviceNames.GetDeviceTypeName(managedInterface) + " " + ((ILiveDevice) managedInterface).Name + " (" + ((ILiveDevice) managedInterface).GetIdentifierString() + ") " + text;
    }

    /// <summary>
    /// Devices reachable by direct IP are logged at info level; devices reachable only via
    /// broadcast are logged at error level.
    /// </summary>
    private static void LogDeviceFound(IManagedENetInterface managedInterface, IRemoteENetDevice device)
    {
      if (device.CanUseIp)
        Log.Info((object) DescribeDevice(managedInterface, string.Format("found via adapter at {0}", (object) device.IpAddress)));
      else
        Log.Error((object) DescribeDevice(managedInterface, string.Format("found via broadcast at {0}", (object) device.IpAddress)));
    }

    private bool IsFiltered(IPAddress address)
    {
      return this.interfaceFilter != null && ((IEnumerable<string>) this.interfaceFilter).Contains<string>(address.ToString());
    }

    /// <summary>
    /// Returns the first managed interface whose Represents accepts the device, or null. Callers
    /// already hold managedInterfacesLock; Monitor locks are re-entrant, so taking it again here is
    /// allowed.
    /// </summary>
    private IManagedENetInterface FindManagedInterface(IRemoteENetDevice device)
    {
      lock (this.managedInterfacesLock)
      {
        for (int index = 0; index < this.managedInterfaces.Count; ++index)
        {
          IManagedENetInterface managedEnetInterface = this.managedInterfaces[index];
          if (managedEnetInterface.Represents(device))
            return managedEnetInterface;
        }
      }
      return (IManagedENetInterface) null;
    }

    /// <summary>
    /// Splits the work into three sets: ports whose adapter MAC, IP and mask still exist (kept),
    /// ports no longer matched (removed), and unfiltered addresses with no port (new). Changing
    /// only the mask of an address therefore removes its port and creates a new one.
    /// </summary>
    private void OnNetworkChanged(object sender, EventArgs e)
    {
      IReadOnlyCollection<AdapterInfo> adapters = NetworkInfo.Adapters;
      List<KPY> currentPorts;
      // The snapshot lets adapters be matched without holding the port lock.
      lock (this.discoveryPortsLock)
        currentPorts = new List<KPY>((IEnumerable<KPY>) this.discoveryPorts);
      List<KPY> keptPorts = new List<KPY>();
      // Starts from every port and drops each one that gets matched; whatever remains is shut down
      // below.
      List<KPY> removedPorts = new List<KPY>((IEnumerable<KPY>) this.discoveryPorts);
      List<Tuple<string, PhysicalAddress, IPAddress, IPAddress>> newAddresses = new List<Tuple<string, PhysicalAddress, IPAddress, IPAddress>>();
      foreach (AdapterInfo adapterInfo in (IEnumerable<AdapterInfo>) adapters)
      {
        foreach ((IPAddress, IPAddress) ipv4Address in adapterInfo.Ipv4Addresses)
        {
          KPY existingPort = (KPY) null;
          if (!this.IsFiltered(ipv4Address.Item1))
          {
            foreach (KPY candidate in currentPorts)
            {
              // All three of MAC, IP and mask must be equal for a port to be kept.
              if (candidate.Port.PhysicalAddress.Equals(adapterInfo.MacAddress) && ipv4Address.Item1.Equals(candidate.Port.IpAddress) && ipv4Address.Item2.Equals(candidate.Port.SubnetMask))
              {
                existingPort = candidate;
                removedPorts.Remove(candidate);
                break;
              }
            }
            if (existingPort != null)
              keptPorts.Add(existingPort);
            else
              newAddresses.Add(new Tuple<string, PhysicalAddress, IPAddress, IPAddress>("adapter " + adapterInfo.Name + " (" + adapterInfo.NetworkInterface.Description + ")", adapterInfo.MacAddress, ipv4Address.Item1, ipv4Address.Item2));
          }
        }
      }
      // The shared lists are rebuilt from the kept ports in one locked step, so readers never see
      // them out of step with each other.
      lock (this.discoveryPortsLock)
      {
        this.discoveryPorts.Clear();
        this.LocalIPsWithEnet.Clear();
        this.configuration.EnabledEnetIpAddresses.Clear();
        this.discoveryPorts.AddRange((IEnumerable<KPY>) keptPorts);
        this.LocalIPsWithEnet.AddRange(this.discoveryPorts.Select<KPY, IPAddress>((Func<KPY, IPAddress>) (port => port.Port.IpAddress)));
        this.configuration.EnabledEnetIpAddresses.AddRange(this.discoveryPorts.Select<KPY, string>((Func<KPY, string>) (port => port.Port.IpAddress.ToString())));
      }
      // Removed ports are shut down outside the lock, as Disable does.
      foreach (KPY kpy in removedPorts)
      {
        kpy.D();
        kpy.Port.Disable();
        // A call from the InterfaceFilter setter passes this as sender and is logged as an IP
        // change; calls from NetworkInfo.Changed are logged as adapter removals.
        if (sender != (object) this)
          Log.InfoFormat("adapter port disabled: {0} [{1}]", (object) kpy.Port.IpAddress, (object) (ushort) 31772);
        else
          Log.InfoFormat("changed IP addresses: disabled port {0} [{1}]", (object) kpy.Port.IpAddress, (object) (ushort) 31772);
      }
      // Unlike Enable, a new address is checked against every enabled IP on all adapters. Because
      // LocalIPsWithEnet grows as each new port opens, a second new address on the same subnet
      // becomes non-primary.
      foreach (Tuple<string, PhysicalAddress, IPAddress, IPAddress> tuple in newAddresses)
      {
        bool primaryOnSubnet = true;
        // The candidate's own mask is used for the subnet comparison.
        foreach (IPAddress localIpWithEnet in this.LocalIPsWithEnet)
        {
          if (ENetPort.SubnetEquals(localIpWithEnet, tuple.Item3, tuple.Item4))
          {
            primaryOnSubnet = false;
            break;
          }
        }
        if (this.EnablePort(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, primaryOnSubnet))
        {
          this.LocalIPsWithEnet.Add(tuple.Item3);
          this.configuration.EnabledEnetIpAddresses.Add(tuple.Item3.ToString());
        }
      }
    }

    /// <summary>
    /// Returns false and creates no discovery object if the underlying ENetPort fails to enable; on
    /// success the new KPY is registered and its existing devices are announced.
    /// </summary>
    private bool EnablePort(
      string description,
      PhysicalAddress macAddress,
      IPAddress ipAddress,
      IPAddress subnetMask,
      bool primaryOnSubnet)
    {
      ENetPort port = new ENetPort(description, macAddress, ipAddress, subnetMask);
      port.Enable();
      if (port.Enabled)
      {
        Log.InfoFormat("adapter port enabled: {0} [{1}] {2}", (object) port.IpAddress, (object) (ushort) 31772, (object) description);
      }
      else
      {
        ErrorLog.ErrorFormat("enabling adapter port FAILED: {0} [{1}] {2}", (object) port.IpAddress, (object) (ushort) 31772, (object) description);
        return false;
      }
      // The parts of the assembly version are narrowed to byte and ushort, so a Build of 70000
      // would be reported as 4464.
      Version version = Assembly.GetExecutingAssembly().GetName().Version;
      KPY kpy = new KPY(port, primaryOnSubnet, new VersionNo((byte) version.Major, (byte) version.Minor, (ushort) version.Build), new VersionNo((byte) 1, (byte) 0, (ushort) 0), (IENetSympholightDataProvider) this, this.temperatureProvider, ENetDeviceType.SympholightDirectorNative);
      // The handler is attached before the port is registered and K is called, so discovery events
      // raised from then on reach OnPortDiscoveryEvent.
      kpy.OnEvent += new EventHandler<ENetPortDiscoveryEventArgs>(this.OnPortDiscoveryEvent);
      // Show identity is applied before the port is published, so it already carries the current
      // show data when K runs.
      this.ApplyShowInfo(kpy);
      // Adding the port and calling K happen together under the port lock, so a concurrent
      // OnShowLoaded or reconcile sees either neither or both.
      lock (this.discoveryPortsLock)
      {
        this.discoveryPorts.Add(kpy);
        kpy.K();
      }
      // Devices the port already holds are passed through the normal found path. This runs outside
      // the port lock, since OnDeviceFound takes the interface lock.
      foreach (IRemoteENetDevice device in (IEnumerable<IRemoteENetDevice>) kpy.Devices)
        this.OnDeviceFound(device);
      return true;
    }

    /// <summary>
    /// Other discovery event kinds are ignored.
    /// </summary>
    private void OnPortDiscoveryEvent(object sender, ENetPortDiscoveryEventArgs e)
    {
      switch (e.Event)
      {
        case ENetDiscoveryEvent.DeviceFound:
          this.OnDeviceFound(e.Device);
          break;
        case ENetDiscoveryEvent.DeviceLost:
          this.OnDeviceLost(e.Device);
          break;
      }
    }

    /// <summary>
    /// Matches the managed interface's concrete type to the remote device type. On a type match the
    /// old device is force-disposed and then the new one set. Otherwise the interface is cleared
    /// first and the old device disposed, and that path still returns true, which is how a null
    /// device detaches an interface. It returns false only for types not listed here, such as SPY.
    /// </summary>
    private static bool TryAssignDevice(IManagedENetInterface managedInterface, IRemoteENetDevice device)
    {
      IRemoteENetDevice oldDevice = managedInterface.Device;
      DPY dpy;
      if ((dpy = managedInterface as DPY) != null)
      {
        if (device is RemoteENet1Device enet1Device)
        {
          oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
          dpy.DY(enet1Device);
          return true;
        }
        dpy.DY((RemoteENet1Device) null);
        oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
        return true;
      }
      MPY mpy;
      if ((mpy = managedInterface as MPY) != null)
      {
        if (device is RemoteENet2DeviceLegacy legacyDevice)
        {
          oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
          mpy.SetDevice(legacyDevice);
          return true;
        }
        mpy.SetDevice((RemoteENet2DeviceLegacy) null);
        oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
        return true;
      }
      ZPY zpy;
      if ((zpy = managedInterface as ZPY) != null)
      {
        if (device is RemoteENet2DeviceSympl symplDevice)
        {
          oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
          zpy.DY(symplDevice);
          return true;
        }
        zpy.DY((RemoteENet2DeviceSympl) null);
        oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
        return true;
      }
      OPY opy;
      if ((opy = managedInterface as OPY) != null)
      {
        if (device is FPY fpyDevice)
        {
          oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
          opy.SetDevice(fpyDevice);
          return true;
        }
        opy.SetDevice((FPY) null);
        oldDevice?.DiscoveryDevice.ForceDispose(oldDevice);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Decides under the interface lock whether the device attaches to an existing interface,
    /// creates a new one, or is dropped, then raises DeviceFound outside the lock only when
    /// managedInterface is still set.
    /// </summary>
    private void OnDeviceFound(IRemoteENetDevice device)
    {
      IManagedENetInterface managedInterface;
      lock (this.managedInterfacesLock)
      {
        managedInterface = this.FindManagedInterface(device);
        if (managedInterface != null)
        {
          IRemoteENetDevice currentDevice = managedInterface.Device;
          if (currentDevice != null)
          {
            // A broadcast-only device never replaces a current device that can use IP; the new
            // device is disposed and no event is raised. This check runs first, so an FPY without
            // IP is also dropped here.
            if (currentDevice.CanUseIp && !device.CanUseIp)
            {
              device.DiscoveryDevice.ForceDispose(device);
              managedInterface = (IManagedENetInterface) null;
            }
            else if (device is FPY secondaryRoute)
            {
              // An FPY arriving for an interface that already has a device is reported to an OPY
              // owner as an additional route. It is neither assigned nor disposed, and no event is
              // raised.
              Log.InfoFormat("device {0} discovered via {1} at {2}", (object) currentDevice.Name, (object) device.DiscoveryDevice.Port.NetworkDescription, (object) device.IpAddress);
              (managedInterface as OPY)?.NotifySecondaryRoute(secondaryRoute);
              managedInterface = (IManagedENetInterface) null;
            }
            else if (currentDevice.ConnectionUnreliable)
            {
              // A current device marked ConnectionUnreliable is replaced, and DeviceFound is
              // raised again for the same interface.
              if (TryAssignDevice(managedInterface, device))
              {
                if (!device.CanUseIp)
                  Log.WarnFormat("device {0} unable to establish direct connection", (object) device.Name);
                Log.InfoFormat("device {0} switched from {1} to {2}", (object) currentDevice.Name, (object) currentDevice.DiscoveryDevice.Port.NetworkDescription, (object) device.DiscoveryDevice.Port.NetworkDescription);
              }
              else
              {
                managedInterface = (IManagedENetInterface) null;
              }
            }
            else
            {
              // Otherwise the existing reliable device is kept and the duplicate is disposed.
              device.DiscoveryDevice.ForceDispose(device);
              managedInterface = (IManagedENetInterface) null;
            }
          }
          else
          {
            // An interface with no device, for example after a loss, is re-attached and announced
            // again.
            TryAssignDevice(managedInterface, device);
            LogDeviceFound(managedInterface, device);
            if (!device.CanUseIp)
              Log.WarnFormat("device {0} unable to establish direct connection", (object) device.Name);
          }
        }
        else
        {
          // New interfaces are created by device type; a type not covered here leaves
          // managedInterface null, so the device is neither stored nor announced.
          RemoteENet1Device enet1Device = device as RemoteENet1Device;
          RemoteENet2DeviceLegacy legacyDevice = device as RemoteENet2DeviceLegacy;
          RemoteENet2DeviceSympl symplDevice = device as RemoteENet2DeviceSympl;
          FPY fpyDevice = device as FPY;
          RemoteENet2DeviceRenderEngine renderEngineDevice = device as RemoteENet2DeviceRenderEngine;
          if (enet1Device != null)
            managedInterface = (IManagedENetInterface) new DPY(this.devicesManager, enet1Device);
          else if (legacyDevice != null)
            managedInterface = (IManagedENetInterface) new MPY(this.devicesManager, legacyDevice);
          else if (symplDevice != null)
            managedInterface = (IManagedENetInterface) new ZPY(this.devicesManager, symplDevice);
          else if (fpyDevice != null)
            managedInterface = (IManagedENetInterface) new OPY(this.devicesManager, this.remoteInstanceManager, fpyDevice, false);
          else if (renderEngineDevice != null)
            managedInterface = (IManagedENetInterface) new SPY(this.devicesManager, renderEngineDevice);
          if (managedInterface != null)
          {
            this.managedInterfaces.Add(managedInterface);
            LogDeviceFound(managedInterface, device);
          }
        }
      }
      // The event is raised after releasing the lock so handlers can call back into this manager.
      if (managedInterface == null)
        return;
      this.DeviceFound?.Invoke((object) this, new ENetDeviceEventArgs(managedInterface));
    }

    /// <summary>
    /// Looks for another route to the same device; only if none exists is DeviceLost raised, and
    /// the interface stays in the list either way.
    /// </summary>
    private void OnDeviceLost(IRemoteENetDevice device)
    {
      ENetDeviceEventArgs e = (ENetDeviceEventArgs) null;
      lock (this.managedInterfacesLock)
      {
        IManagedENetInterface managedInterface;
        if ((managedInterface = this.FindManagedInterface(device)) != null)
        {
          IRemoteENetDevice replacement = (IRemoteENetDevice) null;
          lock (this.discoveryPortsLock)
          {
            // Ports are scanned in order and the scan stops at the first port that produced a
            // candidate. Within that port the last matching device wins, because the inner loop
            // does not break.
            for (int index = 0; index < this.discoveryPorts.Count; ++index)
            {
              KPY kpy = this.discoveryPorts[index];
              if (replacement != null)
                break;
              IList<IRemoteENetDevice> devices = kpy.Devices;
              for (int deviceIndex = 0; deviceIndex < devices.Count; ++deviceIndex)
              {
                IRemoteENetDevice candidate = devices[deviceIndex];
                // A candidate needs the same device type, direct IP use, and acceptance by
                // Represents.
                if (candidate.DeviceType == managedInterface.ENetDeviceType && candidate.CanUseIp && managedInterface.Represents(candidate))
                  replacement = candidate;
              }
            }
          }
          // If the interface already holds the chosen device, nothing changes and no event is
          // raised.
          if (managedInterface.Device != replacement)
          {
            // With no replacement, TryAssignDevice(null) detaches and disposes the old device and
            // still returns true, but the null check sends control to the lost branch. For
            // example, a single-port device losing that port is detached and DeviceLost fires.
            if (TryAssignDevice(managedInterface, replacement) && replacement != null)
              Log.Info((object) DescribeDevice(managedInterface, "lost its first-choice network port, switching to "));
            else
            {
              Log.Warn((object) DescribeDevice(managedInterface, "lost its only network port"));
              e = new ENetDeviceEventArgs(managedInterface);
            }
          }
        }
      }
      if (e == null)
        return;
      this.DeviceLost?.Invoke((object) this, e);
    }

    /// <summary>
    /// Builds two 32-bit session values from four bytes each of the show id's byte array and writes
    /// them, with the save id, timestamp and name, into every given port.
    /// </summary>
    private void ApplyShowInfo(params KPY[] ports)
    {
      byte[] byteArray = this.showFileManager.ShowId.ToByteArray();
      // Byte 13 goes into the top 8 bits and byte 6 into the lowest. Bytes 0x12, 0x34, 0x56 and
      // 0x78 at positions 13, 1, 9 and 6 give 0x12345678.
      uint publicKey = (uint) ((int) byteArray[13] << 24 | (int) byteArray[1] << 16 | (int) byteArray[9] << 8) | (uint) byteArray[6];
      uint privateKey = (uint) ((int) byteArray[15] << 24 | (int) byteArray[4] << 16 | (int) byteArray[12] << 8) | (uint) byteArray[7];
      for (int index = 0; index < ports.Length; ++index)
      {
        KPY kpy = ports[index];
        kpy.SessionPublicKey = publicKey;
        kpy.SessionPrivateKey = privateKey;
        kpy.ShowSaveId = this.showFileManager.ShowSavedId;
        kpy.ShowTimestamp = this.showFileManager.ShowSaveTimestamp;
        kpy.ShowName = this.showFileManager.ShowName;
      }
    }

    /// <summary>
    /// Ports are copied under the lock and updated outside it.
    /// </summary>
    private void OnShowLoaded(object sender, EventArgs e)
    {
      KPY[] ports;
      lock (this.discoveryPortsLock)
        ports = this.discoveryPorts.ToArray();
      this.ApplyShowInfo(ports);
    }

    /// <summary>
    /// A save only refreshes the save id and timestamp; the session values and show name are left
    /// as applied on load or port creation.
    /// </summary>
    private void OnShowSaved(object sender, EventArgs e)
    {
      lock (this.discoveryPortsLock)
      {
        for (int index = 0; index < this.discoveryPorts.Count; ++index)
        {
          KPY kpy = this.discoveryPorts[index];
          kpy.ShowSaveId = this.showFileManager.ShowSavedId;
          kpy.ShowTimestamp = this.showFileManager.ShowSaveTimestamp;
        }
      }
    }
  }
}
