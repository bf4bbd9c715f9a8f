using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Extensions.Options;
using StreamingAcnBridge;
using Torverex.Devices.Dmx;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Model.Dmx.StreamingAcn;

namespace Torverex.StreamingAcn
{
    /// <summary>
    /// Repository of the Streaming ACN universes this instance outputs. It keeps the open ports,
    /// resolves for each universe its destination and port, and holds what every packet of this
    /// source carries: CID, source name, priority and sync universe.
    /// </summary>
    [SingletonService(typeof(StreamingAcnUniverseImplementationRepository), typeof(DistributedRepository))]
    public sealed class StreamingAcnUniverseImplementationRepository : StreamingAcnUniverseRepository<StreamingAcnUniverseImplementation>
    {
        /// <summary>
        /// The Streaming ACN UDP port in network byte order.
        /// </summary>
        internal static readonly ushort NetworkPort = (ushort)IPAddress.HostToNetworkOrder((short)StreamingAcnUdpPortAdapter.StreamingAcnUdpPort);

        private readonly DmxFunctionRepository _dmxFunctionRepository;
        private readonly IInstanceInformationProvider _instanceInformationProvider;
        private readonly object _portsLock = new object();
        private readonly List<StreamingAcnUdpPortAdapter> _ports = new List<StreamingAcnUdpPortAdapter>();
        private readonly IDisposable _optionsReloadToken;
        private StreamingAcnOptions _options;
        private int _syncSequence;
        private HashSet<string> _creditedUniverses;

        /// <summary>
        /// Universes are created by the instances that configure them, so remote requests may create
        /// and delete them here.
        /// </summary>
        public StreamingAcnUniverseImplementationRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories,
            IInstanceInformationProvider instanceInformationProvider, IOptionsMonitor<StreamingAcnOptions> options)
            : this(instanceRepositoryPool, functionRepositories?.ToArray() ?? Array.Empty<FunctionRepository>(), instanceInformationProvider, options)
        {
        }

        private StreamingAcnUniverseImplementationRepository(InstanceRepositoryPool instanceRepositoryPool, FunctionRepository[] functionRepositories,
            IInstanceInformationProvider instanceInformationProvider, IOptionsMonitor<StreamingAcnOptions> options)
            : base(instanceRepositoryPool, functionRepositories, false)
        {
            _dmxFunctionRepository = functionRepositories.OfType<DmxFunctionRepository>().FirstOrDefault();
            _instanceInformationProvider = instanceInformationProvider;
            Cid = instanceInformationProvider.InstanceId != Guid.Empty ? instanceInformationProvider.InstanceId : Guid.NewGuid();
            _options = options.CurrentValue;
            UpdateSourceName();
            _optionsReloadToken = options.OnChange(o =>
            {
                _options = o;
                UpdateSourceName();
            });
        }

        /// <summary>
        /// The port used by universes whose destination lies on no port's subnet.
        /// </summary>
        internal StreamingAcnUdpPortAdapter DefaultPort { get; set; }

        /// <summary>
        /// The component identifier of this source.
        /// </summary>
        internal Guid Cid { get; }

        internal string SourceName { get; private set; }

        internal byte Priority => Math.Min(_options.Priority, (byte)200);

        internal ushort SyncUniverse => StreamingAcnUniverseImplementation.IsValidUniverse(_options.SyncUniverse) ? _options.SyncUniverse : (ushort)0;

        internal byte NextSyncSequence() => unchecked((byte)Interlocked.Increment(ref _syncSequence));

        /// <summary>
        /// True when the credit manager of the core gave the universe a DMX credit; nothing is output
        /// before the core has sent its credit list.
        /// </summary>
        internal bool HasCredit(StreamingAcnUniverseImplementation universe) => _creditedUniverses?.Contains(universe.Identifier) == true;

        /// <summary>
        /// Takes the universes that the credit manager of the core gave a DMX credit (its <c>RemoteReloadUniverseMapping</c>); only they
        /// output the frames scheduled by the core's DMX processor.
        /// </summary>
        [RemoteInvocable("ReloadUniverseMapping")]
        internal void ReloadUniverseMapping(List<string> identifiers)
        {
            _creditedUniverses = new HashSet<string>(identifiers ?? new List<string>());
        }

        internal void UpdateSourceName()
        {
            SourceName = string.IsNullOrWhiteSpace(_options.SourceName) ? _instanceInformationProvider.InstanceName : _options.SourceName;
        }

        internal void AddPort(StreamingAcnUdpPortAdapter port)
        {
            lock (_portsLock)
            {
                _ports.Add(port);
            }
            ResolveIpAndPortForAllUniverses();
        }

        internal void RemovePort(StreamingAcnUdpPortAdapter port)
        {
            lock (_portsLock)
            {
                _ports.Remove(port);
            }
            ResolveIpAndPortForAllUniverses();
        }

        internal void ResolveIpAndPortForAllUniverses()
        {
            foreach (var universe in Objects)
            {
                ResolveUniverseIpAndPort(universe);
            }
        }

        /// <summary>
        /// A universe with a unicast address is sent there, through the port whose subnet holds it;
        /// all others are sent to their multicast group through the default port.
        /// </summary>
        internal void ResolveUniverseIpAndPort(StreamingAcnUniverseImplementation universe)
        {
            var ip = universe.UnicastIp;
            StreamingAcnUdpPortAdapter port = null;
            if (ip != 0)
            {
                lock (_portsLock)
                {
                    port = _ports.FirstOrDefault(p => (ip & p.SubnetMask) == p.NetworkId);
                }
            }
            universe.ResolvedOutputIp = ip;
            universe.Port = port;
        }

        /// <summary>
        /// Writes one page of the universe discovery message, listing the output universes in
        /// ascending order; false when there is no such page.
        /// </summary>
        internal unsafe bool PrepareDiscoveryMessage(SendBuffer* buffer, int page)
        {
            var universes = Objects.Where(u => !u.IsInput && StreamingAcnUniverseImplementation.IsValidUniverse(u.UniverseId))
                                   .Select(u => (ushort)u.UniverseId).Distinct().OrderBy(u => u).ToArray();
            var first = page * StreamingAcnPackets.MaxUniversesPerDiscoveryPage;
            if (universes.Length == 0 || first >= universes.Length || page > byte.MaxValue)
            {
                return false;
            }

            var lastPage = (universes.Length - 1) / StreamingAcnPackets.MaxUniversesPerDiscoveryPage;
            var count = Math.Min(StreamingAcnPackets.MaxUniversesPerDiscoveryPage, universes.Length - first);
            buffer->UsedLength = StreamingAcnPackets.FillDiscovery(buffer->Buffer, Cid, SourceName, (byte)page, (byte)Math.Min(lastPage, byte.MaxValue), universes, first, count);
            buffer->Receiver = new SockAddrIn(new InAddr(StreamingAcnPackets.MulticastAddress(StreamingAcnPackets.DiscoveryUniverse)), NetworkPort);
            return true;
        }

        ///<inheritdoc/>
        protected override StreamingAcnUniverseImplementation Construct(string type, string identifier) => new StreamingAcnUniverseImplementation(this, _dmxFunctionRepository, type, identifier);

        ///<inheritdoc/>
        protected override void OnObjectCreated(StreamingAcnUniverseImplementation newObject) => ResolveUniverseIpAndPort(newObject);

        ///<inheritdoc/>
        protected override void OnObjectDeleted(StreamingAcnUniverseImplementation oldObject) => oldObject.Dispose();
    }
}
