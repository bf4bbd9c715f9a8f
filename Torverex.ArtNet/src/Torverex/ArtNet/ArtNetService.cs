/*
 * Runs ArtNet networking as a hosted service that keeps one ArtNetPort for each qualifying local
 * IPv4 address. HandleNetworksChanged is the single rescan routine. The constructor, network
 * change events, option reloads, Pause, Continue and Dispose all call it, and it either tears
 * every port down or rebuilds the set from the adapter list, filtered by the configured allow and
 * deny lists. Ports are added to and removed from the universe repository, which re-resolves all
 * universes when the shared default port changes. A timer sends discovery on every live port, and
 * _lockObject keeps rescans and timer ticks from overlapping.
 */
using System.Net;
using Torverex.Devices.Net;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Devices.Network;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.NetworkInformation;
using Torverex.ArtNet.Properties;

namespace Torverex.ArtNet
{
    [HostedService]
    [RequireOption("ArtNet", null)]
    public sealed class ArtNetService : IInterruptibleHostedService, IDisposable
    {
        /// <summary>
        /// Adapter info is cached by MAC address. Entries are only ever added, so an adapter that
        /// disappears and comes back gets the same info object again.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, ArtNetAdapterInfo> _artnetAdapterInfos = new Dictionary<PhysicalAddress, ArtNetAdapterInfo>();
        private readonly ArtNetDiscoveringDeviceRepository _deviceRepository;
        private readonly Timer _discoveryTimer;
        private readonly ILogger _logger;
        private readonly IOptionsMonitor<ArtNetOptions> _optionsMonitor;
        private readonly IDisposable? _optionsReloadToken;
        private readonly IInstanceInformationProvider _instanceInformationProvider;
        /// <summary>
        /// Guards _ports, _artnetAdapterInfos and changes to the static default port, which are
        /// shared by rescans and the discovery timer thread.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Live ports are keyed by the IPv4 address, read as a uint from its raw address bytes. A
        /// port is added to the universe repository when it is inserted here and removed from it
        /// when it is dropped.
        /// </summary>
        private readonly Dictionary<uint, ArtNetPort> _ports = new Dictionary<uint, ArtNetPort>();
        private readonly ArtNetUniverseImplementationRepository _universeRepository;
        /// <summary>
        /// Read by both rescans and timer ticks on different threads. While it is true, a rescan
        /// removes every port and a tick sends nothing.
        /// </summary>
        private volatile bool _isPaused;

        /// <summary>
        /// Replaced on every options change; rescans and ticks read whichever value is current.
        /// </summary>
        private ArtNetOptions _options;

        public ArtNetService(ILoggerFactory loggerFactory,
                             IInstanceInformationProvider instanceInformationProvider,
                             IOptionsMonitor<ArtNetOptions> options,
                             ArtNetUniverseImplementationRepository universeRepository,
                             ArtNetDiscoveringDeviceRepository deviceRepository)
        {
            _logger = loggerFactory.CreateLogger(Resources.ArtNet_Logger);
            _optionsMonitor = options;
            // The change callback triggers a rescan itself, so new allow and deny lists and a new
            // DefaultInterface take effect without a restart.
            _optionsReloadToken = options.OnChange(ReloadOptions);
            _options = options.CurrentValue;
            _instanceInformationProvider = instanceInformationProvider;
            _universeRepository = universeRepository;
            _deviceRepository = deviceRepository;

            // The initial scan must run after _options and both repositories are assigned, because
            // it reads the options and registers ports. It also runs before the event subscription
            // and the timer start, so ports already exist at the first discovery tick.
            HandleNetworksChanged(null, EventArgs.Empty);

            NetworkInfo.Changed += HandleNetworksChanged;
            // The first discovery runs after 2750 ms and then repeats every 2750 ms on a thread
            // pool thread.
            _discoveryTimer = new Timer(HandleDiscoveryTimerTick, null, 2750, 2750);
            _deviceRepository.DevicesIPsPerUniverseChanged += HandleDevicesIPsPerUniverseChanged;
        }

        public void Dispose()
        {
            // The event handlers, timer and reload token are released first, so no further rescans
            // or ticks are queued for a service that is going away.
            _deviceRepository.DevicesIPsPerUniverseChanged -= HandleDevicesIPsPerUniverseChanged;
            NetworkInfo.Changed -= HandleNetworksChanged;
            _discoveryTimer.Dispose();
            _optionsReloadToken?.Dispose();
            // Setting the flag sends the following call into the teardown branch even when ArtNet
            // is enabled in options.
            _isPaused = true;
            // Force removal of all ports.
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// There is nothing to start here, because ports come from the constructor's scan and later
        /// rescans.
        /// </summary>
        public Task StartAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        public void Pause()
        {
            // Just make sure no ports survive the pause.
            _isPaused = true;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        public void Continue()
        {
            _isPaused = false;
            // Scan for new available networks and create ports again.
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        private void ReloadOptions(ArtNetOptions options)
        {
            _options = options;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        private void HandleNetworksChanged(object? sender, EventArgs args)
        {
            // The teardown branch is used when the service is paused, disposed or disabled in
            // options.
            if (_isPaused || !_options.IsEnabled)
            {
                // Ports are copied out under the lock but removed from the repository and disposed
                // only after the lock is released, so disposal never runs while _lockObject is
                // held.
                var oldPorts = new List<ArtNetPort>();

                lock (_lockObject)
                {
                    foreach (var port in _ports.Values)
                    {
                        oldPorts.Add(port);
                    }

                    _ports.Clear();

                    // The default port is cleared only when one was set, which avoids resolving
                    // all universes again on repeated teardowns.
                    if (ArtNetUniverseImplementation.DefaultPort != null)
                    {
                        ArtNetUniverseImplementation.DefaultPort = null;
                        _universeRepository.ResolveIpAndPortForAllUniverses();
                    }
                }

                foreach (var port in oldPorts)
                {
                    _universeRepository.RemovePort(port);
                    port.Dispose();
                }
            }
            else
            {
                // The lists are parsed fresh on every rescan, and entries that fail to parse are
                // dropped silently. An allow list whose entries all fail to parse ends up empty
                // and therefore admits everything.
                var macAllowList = new List<PhysicalAddress>();
                var macDenyList = new List<PhysicalAddress>();
                var ipAllowList = new List<uint>();
                var ipDenyList = new List<uint>();

                // Parse MAC and ip address allow and deny lists.
                if (_options.MacAllowList != null)
                {
                    foreach (var mac in _options.MacAllowList)
                    {
                        if (PhysicalAddress.TryParse(mac, out var macAddress)) macAllowList.Add(macAddress);
                    }
                }

                if (_options.MacDenyList != null)
                {
                    foreach (var mac in _options.MacDenyList)
                    {
                        if (PhysicalAddress.TryParse(mac, out var macAddress)) macDenyList.Add(macAddress);
                    }
                }

                if (_options.IpAllowList != null)
                {
                    foreach (var ip in _options.IpAllowList)
                    {
                        if (IPAddress.TryParse(ip, out var ipAddress))
                        {
                            // IPv4 addresses are compared as the uint read from their four address
                            // bytes. This is the same form used for adapter addresses below and
                            // for the _ports key.
                            ipAllowList.Add(BitConverter.ToUInt32(ipAddress.GetAddressBytes()));
                        }
                    }
                }

                if (_options.IpDenyList != null)
                {
                    foreach (var ip in _options.IpDenyList)
                    {
                        if (IPAddress.TryParse(ip, out var ipAddress))
                        {
                            ipDenyList.Add(BitConverter.ToUInt32(ipAddress.GetAddressBytes()));
                        }
                    }
                }

                var portsToRemove = new List<(uint, ArtNetPort)>();
                var adapters = NetworkInfo.Adapters;
                var confirmedIps = new List<uint>();
                var usedSubnets = new List<uint>();

                lock (_lockObject)
                {
                    foreach (var adapter in adapters)
                    {
                        // An empty allow list admits every adapter. The deny list is checked
                        // afterwards, so a MAC in both lists is rejected.
                        if (macAllowList.Count > 0 && !macAllowList.Contains(adapter.MacAddress)) continue;
                        if (macDenyList.Contains(adapter.MacAddress)) continue;

                        if (!_artnetAdapterInfos.TryGetValue(adapter.MacAddress, out var artnetAdapterInfo))
                        {
                            artnetAdapterInfo = new ArtNetAdapterInfo(adapter.Name, adapter.MacAddress);
                            _artnetAdapterInfos[adapter.MacAddress] = artnetAdapterInfo;
                        }

                        foreach (var (address, subnetMask) in adapter.Ipv4Addresses)
                        {
                            var ipAddress = address;
                            // broadcastAddress holds the subnet mask, so networkNetworkAddress is
                            // the mask as a uint, and it is also the second address handed to the
                            // port.
                            var broadcastAddress = subnetMask;
                            var ipNetworkAddress = BitConverter.ToUInt32(ipAddress.GetAddressBytes());
                            var networkNetworkAddress = BitConverter.ToUInt32(broadcastAddress.GetAddressBytes());

                            if (ipAllowList.Count > 0 && !ipAllowList.Contains(ipNetworkAddress)) continue;
                            if (ipDenyList.Contains(ipNetworkAddress)) continue;

                            var fullNetworkIp = ipNetworkAddress & networkNetworkAddress;

                            if (usedSubnets.Contains(fullNetworkIp))
                            {
                                _logger.LogWarning(Resources.ArtNetDuplicateSubnet, ipAddress.ToString(), adapter.Name);
                                continue;
                            }

                            confirmedIps.Add(ipNetworkAddress);
                            usedSubnets.Add(fullNetworkIp);

                            // Existing ports are kept as they are, so a rescan with no changes
                            // creates and disposes nothing.
                            if (!_ports.ContainsKey(ipNetworkAddress))
                            {
                                var port = new ArtNetPort(_logger, _instanceInformationProvider, _optionsMonitor, _deviceRepository, _universeRepository, artnetAdapterInfo, new SockAddrIn(new InAddr(ipNetworkAddress), 0), new SockAddrIn(new InAddr(networkNetworkAddress), 0));
                                _ports[ipNetworkAddress] = port;
                                _universeRepository.AddPort(port);
                            }
                        }
                    }

                    // Add ports which are no longer confirmed to be removed.
                    portsToRemove.AddRange(_ports
                                          .Where(existingPort => !confirmedIps.Contains(existingPort.Key))
                                          .Select(existingPort => (existingPort.Key, existingPort.Value)));

                    // Ports are dropped from the repository and the dictionary under the lock, so
                    // a concurrent tick cannot send on them. Their disposal waits until after the
                    // lock.
                    foreach (var (ipNetworkAddress, port) in portsToRemove)
                    {
                        _universeRepository.RemovePort(port);
                        _ports.Remove(ipNetworkAddress);
                    }

                    // The default port is recomputed on every rescan. An unparsable default
                    // interface with several ports leaves the previous value in place, unless it
                    // is a removed port.
                    var oldDefaultPort = ArtNetUniverseImplementation.DefaultPort;

                    // An IP DefaultInterface selects the port with that address, and a MAC one
                    // selects the first port on that adapter. Either yields null when nothing
                    // matches, even if exactly one port exists.
                    if (IPAddress.TryParse(_options.DefaultInterface, out var localIpAddress))
                    {
                        // DefaultInterface is an ip address.
                        ArtNetUniverseImplementation.DefaultPort = _ports.Where(p => new IPAddress(p.Key).Equals(localIpAddress)).Select(p => p.Value).FirstOrDefault();
                    }
                    else if (!string.IsNullOrEmpty(_options.DefaultInterface) && PhysicalAddress.TryParse(_options.DefaultInterface, out var localPhysicalAddress))
                    {
                        // DefaultInterface is a MAC address.
                        ArtNetUniverseImplementation.DefaultPort = _ports.Where(p => localPhysicalAddress.Equals(p.Value.AdapterInfo.MacAddress)).Select(p => p.Value).FirstOrDefault();
                    }
                    else if (_ports.Count == 1)
                    {
                        // If there is exactly one available network interface, use it
                        ArtNetUniverseImplementation.DefaultPort = _ports.First().Value;
                    }
                    else if (oldDefaultPort != null && !_ports.ContainsValue(oldDefaultPort))
                    {
                        // Reached only when no DefaultInterface parsed and there are zero or
                        // several ports. A default that was just removed is cleared so that
                        // universes stop using it.
                        ArtNetUniverseImplementation.DefaultPort = null;
                    }

                    // This is a reference comparison, so universes are resolved again only on a
                    // real change. For example, going from one port to two with no
                    // DefaultInterface keeps the old default and skips the resolve.
                    if (oldDefaultPort != ArtNetUniverseImplementation.DefaultPort)
                    {
                        _universeRepository.ResolveIpAndPortForAllUniverses();
                    }
                }

                foreach (var (_, port) in portsToRemove)
                {
                    port.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on the timer thread and holds the lock while sending, so a rescan cannot remove a
        /// port in the middle of the loop.
        /// </summary>
        private void HandleDiscoveryTimerTick(object? e)
        {
            if (!_isPaused && _options.IsEnabled)
            {
                lock (_lockObject)
                {
                    foreach (var port in _ports.Values)
                    {
                        port.SendDiscoveryMessage();
                    }
                }
            }
        }

        private void HandleDevicesIPsPerUniverseChanged(object? sender, EventArgs e)
        {
            // Pushes the device repository's whole current map, not only what changed.
            _universeRepository.UpdateDevicesIPsPerUniverse(_deviceRepository.DevicesIPsPerUniverse);
        }
    }
}
