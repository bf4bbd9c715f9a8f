using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StreamingAcnBridge;
using Torverex.Devices.Net;
using Torverex.Devices.Network;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.StreamingAcn.Properties;

namespace Torverex.StreamingAcn
{
    /// <summary>
    /// Hosted service that keeps one Streaming ACN port per accepted IPv4 subnet, rebuilding the port
    /// set whenever networks, options or the paused state change, and sends the universe discovery
    /// message every 10 seconds.
    /// </summary>
    [HostedService]
    [RequireOption("StreamingAcn", null)]
    public sealed class StreamingAcnService : IInterruptibleHostedService, IDisposable
    {
        /// <summary>
        /// E1.31 universe discovery interval in milliseconds.
        /// </summary>
        private const int DiscoveryInterval = 10000;

        private readonly Dictionary<PhysicalAddress, DeviceInfo> _deviceInfos = new Dictionary<PhysicalAddress, DeviceInfo>();
        private readonly Timer _discoveryTimer;
        private readonly IInstanceInformationProvider _instanceInformationProvider;
        private readonly object _lockObject = new object();
        private readonly ILogger _logger;
        private readonly IDisposable _optionsReloadToken;
        private readonly Dictionary<uint, StreamingAcnUdpPortAdapter> _ports = new Dictionary<uint, StreamingAcnUdpPortAdapter>();
        private readonly StreamingAcnUniverseImplementationRepository _universeRepository;
        private volatile bool _isPaused;
        private StreamingAcnOptions _options;

        public StreamingAcnService(ILoggerFactory loggerFactory, IInstanceInformationProvider instanceInformationProvider, IOptionsMonitor<StreamingAcnOptions> options,
            StreamingAcnUniverseImplementationRepository universeRepository)
        {
            _logger = loggerFactory.CreateLogger(Resources.StreamingAcn_Logger);
            _instanceInformationProvider = instanceInformationProvider;
            _universeRepository = universeRepository;
            _options = options.CurrentValue;
            _optionsReloadToken = options.OnChange(ReloadOptions);

            HandleNetworksChanged(null, EventArgs.Empty);

            NetworkInfo.Changed += HandleNetworksChanged;
            _discoveryTimer = new Timer(HandleDiscoveryTimerTick, null, DiscoveryInterval, DiscoveryInterval);
        }

        public void Dispose()
        {
            NetworkInfo.Changed -= HandleNetworksChanged;
            _discoveryTimer.Dispose();
            _optionsReloadToken?.Dispose();
            // Paused, the rescan removes and disposes every port.
            _isPaused = true;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        public void Pause()
        {
            _isPaused = true;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        public void Continue()
        {
            _isPaused = false;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        private void ReloadOptions(StreamingAcnOptions options)
        {
            _options = options;
            HandleNetworksChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Tears down all ports when paused or disabled; otherwise opens a port for the first address
        /// of every subnet that the allow and deny lists accept and closes the ports of addresses gone.
        /// </summary>
        private void HandleNetworksChanged(object sender, EventArgs args)
        {
            var portsToRemove = new List<StreamingAcnUdpPortAdapter>();

            lock (_lockObject)
            {
                var confirmedIps = new List<uint>();

                if (!_isPaused && _options.IsEnabled)
                {
                    var macAllowList = ParseMacs(_options.MacAllowList);
                    var macDenyList = ParseMacs(_options.MacDenyList);
                    var ipAllowList = ParseIps(_options.IpAllowList);
                    var ipDenyList = ParseIps(_options.IpDenyList);
                    var usedSubnets = new List<uint>();

                    foreach (var adapter in NetworkInfo.Adapters)
                    {
                        if (macAllowList.Count > 0 && !macAllowList.Contains(adapter.MacAddress)) continue;
                        if (macDenyList.Contains(adapter.MacAddress)) continue;

                        if (!_deviceInfos.TryGetValue(adapter.MacAddress, out var deviceInfo))
                        {
                            deviceInfo = new DeviceInfo(adapter.Name, adapter.MacAddress);
                            _deviceInfos[adapter.MacAddress] = deviceInfo;
                        }

                        foreach (var (address, mask) in adapter.Ipv4Addresses)
                        {
                            var ip = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
                            var subnetMask = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);

                            if (ipAllowList.Count > 0 && !ipAllowList.Contains(ip)) continue;
                            if (ipDenyList.Contains(ip)) continue;

                            if (usedSubnets.Contains(ip & subnetMask))
                            {
                                _logger.LogWarning(Resources.StreamingAcnDuplicateSubnet, address.ToString(), adapter.Name);
                                continue;
                            }
                            usedSubnets.Add(ip & subnetMask);
                            confirmedIps.Add(ip);

                            if (!_ports.ContainsKey(ip))
                            {
                                var port = new StreamingAcnUdpPortAdapter(_logger, _instanceInformationProvider, _universeRepository, deviceInfo,
                                    new SockAddrIn(new InAddr(ip), 0), new SockAddrIn(new InAddr(subnetMask), 0));
                                _ports[ip] = port;
                                _universeRepository.AddPort(port);
                            }
                        }
                    }
                }

                foreach (var (ip, port) in _ports.Where(p => !confirmedIps.Contains(p.Key)).ToArray())
                {
                    _ports.Remove(ip);
                    _universeRepository.RemovePort(port);
                    portsToRemove.Add(port);
                }

                // The default port: the one named by DefaultInterface (IP or MAC address), else the
                // only port there is.
                if (IPAddress.TryParse(_options.DefaultInterface, out var defaultIp))
                {
                    _universeRepository.DefaultPort = _ports.Where(p => new IPAddress(p.Key).Equals(defaultIp)).Select(p => p.Value).FirstOrDefault();
                }
                else if (!string.IsNullOrEmpty(_options.DefaultInterface) && PhysicalAddress.TryParse(_options.DefaultInterface, out var defaultMac))
                {
                    _universeRepository.DefaultPort = _ports.Values.FirstOrDefault(p => defaultMac.Equals(p.DeviceInfo.MacAddress));
                }
                else
                {
                    _universeRepository.DefaultPort = _ports.Count == 1 ? _ports.Values.First() : null;
                }
            }

            foreach (var port in portsToRemove)
            {
                port.Dispose();
            }
        }

        private void HandleDiscoveryTimerTick(object state)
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

        private static List<PhysicalAddress> ParseMacs(string[] macs)
        {
            var list = new List<PhysicalAddress>();
            foreach (var mac in macs ?? Array.Empty<string>())
            {
                if (PhysicalAddress.TryParse(mac, out var macAddress)) list.Add(macAddress);
            }
            return list;
        }

        private static List<uint> ParseIps(string[] ips)
        {
            var list = new List<uint>();
            foreach (var ip in ips ?? Array.Empty<string>())
            {
                if (IPAddress.TryParse(ip, out var ipAddress)) list.Add(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0));
            }
            return list;
        }
    }
}
