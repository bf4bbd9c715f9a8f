using Torverex.ArtNet.Protocol;
using Torverex.Devices.Dmx;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Timing;
using Torverex.Model.Dmx.ArtNet;
using Torverex.Model.Dmx.StreamingAcn;
using Microsoft.Extensions.Options;

namespace Torverex.ArtNet;

/// <summary>
/// Repository of the Art-Net universes this instance outputs or receives. It keeps the open ports,
/// resolves for each universe its destination address and port, and hands received DMX of input
/// universes to the <see cref="IDmxInReceiver"/>.
/// </summary>
[SingletonService(typeof(ArtNetUniverseImplementationRepository), typeof(DistributedRepository))]
public sealed unsafe class ArtNetUniverseImplementationRepository : ArtNetUniverseRepository<ArtNetUniverseImplementation>
{
    /// <summary>
    /// Number of 15-bit port-addresses.
    /// </summary>
    private const int PortAddressCount = 0x8000;

    /// <summary>
    /// An Art-Net universe has one port, whose data starts at the beginning of the array.
    /// </summary>
    private static readonly int[] UniverseDataOffsets = { 0 };

    private readonly bool[] _dmxInAllowed = new bool[PortAddressCount];
    private readonly DmxFunctionRepository? _dmxFunctionRepository;
    private readonly IDmxInReceiver _dmxInReceiver;
    private readonly object _portsLock = new object();
    private readonly List<ArtNetPort> _ports = new List<ArtNetPort>();
    private readonly IDisposable? _optionsReloadToken;
    private IReadOnlyDictionary<ushort, IReadOnlyList<uint>> _devicesIPsPerUniverse = new Dictionary<ushort, IReadOnlyList<uint>>();
    private Guid[] _sympholightUniverses = Array.Empty<Guid>();
    private HashSet<string>? _creditedUniverses;

    /// <summary>
    /// Universes are created by the instances that configure them, so remote requests may create
    /// and delete them here.
    /// </summary>
    public ArtNetUniverseImplementationRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories,
        IDmxInReceiver dmxInReceiver, IOptionsMonitor<ArtNetOptions> options)
        : this(instanceRepositoryPool, functionRepositories?.ToArray() ?? Array.Empty<FunctionRepository>(), dmxInReceiver, options)
    {
    }

    private ArtNetUniverseImplementationRepository(InstanceRepositoryPool instanceRepositoryPool, FunctionRepository[] functionRepositories,
        IDmxInReceiver dmxInReceiver, IOptionsMonitor<ArtNetOptions> options)
        : base(instanceRepositoryPool, functionRepositories, false)
    {
        _dmxFunctionRepository = functionRepositories.OfType<DmxFunctionRepository>().FirstOrDefault();
        _dmxInReceiver = dmxInReceiver;
        ApplyOptions(options.CurrentValue);
        _optionsReloadToken = options.OnChange(ApplyOptions);
    }

    /// <summary>
    /// Adds an opened port and re-resolves every universe, which may now reach its device through it.
    /// </summary>
    internal void AddPort(ArtNetPort port)
    {
        lock (_portsLock)
        {
            _ports.Add(port);
        }
        ResolveIpAndPortForAllUniverses();
    }

    /// <summary>
    /// Removes a port before it is disposed; universes sending through it are resolved again.
    /// </summary>
    internal void RemovePort(ArtNetPort port)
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
    /// The destination is the universe's unicast address, else the one device that outputs the
    /// universe, else (0) the subnet broadcast. The port is the one whose subnet holds the
    /// destination; null sends through the default port.
    /// </summary>
    internal void ResolveUniverseIpAndPort(ArtNetUniverseImplementation universe)
    {
        var ip = universe.UnicastIp;
        if (ip == 0 && universe.UniverseId >= 0 && _devicesIPsPerUniverse.TryGetValue((ushort)universe.UniverseId, out var deviceIps) && deviceIps.Count == 1)
        {
            ip = deviceIps[0];
        }

        ArtNetPort? port = null;
        if (ip != 0)
        {
            lock (_portsLock)
            {
                port = _ports.FirstOrDefault(p => (ip & p.SubnetMask) == (p.IpAddress & p.SubnetMask));
            }
        }

        universe.ResolvedOutputIp = ip;
        universe.Port = port;
    }

    internal void UpdateDevicesIPsPerUniverse(IReadOnlyDictionary<ushort, IReadOnlyList<uint>> devicesIPsPerUniverse)
    {
        _devicesIPsPerUniverse = devicesIPsPerUniverse;
        ResolveIpAndPortForAllUniverses();
    }

    /// <summary>
    /// Turns the reception of a port-address on or off; it stays on while any input universe uses it.
    /// </summary>
    internal void AllowDmxIn(int universe, bool isAllowed)
    {
        if (universe < 0 || universe >= PortAddressCount)
        {
            return;
        }
        _dmxInAllowed[universe] = isAllowed || Objects.Any(u => u.IsInput && u.UniverseId == universe);
    }

    /// <summary>
    /// Hands the data of a received ArtDmx of an input universe to the DMX input receiver.
    /// </summary>
    internal void HandleDmxIn(ArtDmx* artDmx)
    {
        var universe = artDmx->PortAddress;
        if (!_dmxInAllowed[universe])
        {
            return;
        }
        var length = Math.Min((artDmx->LengthHigh << 8) | artDmx->LengthLow, ArtDmx.MaxDataLength);
        _dmxInReceiver.HandleReceivedFrame(universe, HighResolutionCounter.Microseconds, 0, length, artDmx->Data);
    }

    /// <summary>
    /// Takes one rendered frame from the DMX processor of the core (its <c>SetDmxValuesRemoteInvocable</c>): every universe schedules the data
    /// of its Sympholight universe for <paramref name="outputTime"/>. The Sympholight universe of each data array comes with the first frame
    /// after a change of the mapping and is null while it stays the same.
    /// </summary>
    /// <param name="universeIds">The Sympholight universe of each entry of <paramref name="dmxData"/>, or null for the last one sent.</param>
    /// <param name="dmxData">The DMX data per Sympholight universe.</param>
    /// <param name="outputTime">The time in microseconds (the pool's counter) the frame is to be output.</param>
    /// <param name="frameId">The id of the frame.</param>
    [RemoteInvocable("SetDmxValues")]
    internal void SetDmxValues(Guid[]? universeIds, byte[][] dmxData, long outputTime, uint frameId)
    {
        if (universeIds != null)
        {
            _sympholightUniverses = universeIds;
        }
        var sympholightUniverses = _sympholightUniverses;

        // The core's DMX processor sends the frames of its Streaming ACN universes here too; they take them through the DMX
        // function repository and check their own credit.
        foreach (var universe in _dmxFunctionRepository?.Objects.OfType<StreamingAcnUniverse>() ?? Enumerable.Empty<StreamingAcnUniverse>())
        {
            ScheduleFrame((IDmxOutputDevice)universe, universe.SympholightUniverse, sympholightUniverses, dmxData, outputTime, frameId);
        }

        // Nothing is output before the credit manager of the core has told which universes have a credit.
        if (_creditedUniverses == null)
        {
            return;
        }

        foreach (var universe in Objects)
        {
            ScheduleFrame(universe, universe.SympholightUniverse, sympholightUniverses, dmxData, outputTime, frameId);
        }
    }

    /// <summary>
    /// Schedules the data of <paramref name="sympholightUniverse"/> in the core's frame on <paramref name="device"/>; a universe that the
    /// frame does not hold is left alone.
    /// </summary>
    private static void ScheduleFrame(IDmxOutputDevice device, Guid sympholightUniverse, Guid[] sympholightUniverses, byte[][]? dmxData, long outputTime, uint frameId)
    {
        var index = Array.IndexOf(sympholightUniverses, sympholightUniverse);
        if (index < 0 || dmxData == null || index >= dmxData.Length || dmxData[index] == null)
        {
            return;
        }

        // The universe reads up to a full DMX frame from the data.
        var values = dmxData[index];
        if (values.Length < ArtDmx.MaxDataLength)
        {
            Array.Resize(ref values, ArtDmx.MaxDataLength);
        }
        fixed (byte* data = values)
        {
            device.ScheduleNextFrame(data, UniverseDataOffsets, null!, outputTime, frameId);
        }
    }

    /// <summary>
    /// Takes the universes that the credit manager of the core gave a DMX credit (its <c>SetUniverseMappingRemoteInvocable</c>); only they
    /// output frames.
    /// </summary>
    [RemoteInvocable("SetUniverseMapping")]
    internal void SetUniverseMapping(List<string> identifiers)
    {
        _creditedUniverses = new HashSet<string>(identifiers ?? new List<string>());
        foreach (var universe in Objects)
        {
            universe.HasCredit = _creditedUniverses.Contains(universe.Identifier);
        }
    }

    ///<inheritdoc/>
    protected override ArtNetUniverseImplementation Construct(string type, string identifier) => new ArtNetUniverseImplementation(this, _dmxFunctionRepository, type, identifier);

    ///<inheritdoc/>
    protected override void OnObjectCreated(ArtNetUniverseImplementation newObject)
    {
        if (_creditedUniverses != null)
        {
            newObject.HasCredit = _creditedUniverses.Contains(newObject.Identifier);
        }
        AllowDmxIn(newObject.UniverseId, newObject.IsInput);
        ResolveUniverseIpAndPort(newObject);
    }

    /// <summary>
    /// After a resynchronization with the pool, asks the core for its universe mapping and credits again (its <c>ReloadUniverseMapping</c>).
    /// </summary>
    protected override void OnReload()
    {
        InvokeEverywhere("ReloadUniverseMapping");
    }

    ///<inheritdoc/>
    protected override void OnObjectDeleted(ArtNetUniverseImplementation oldObject)
    {
        oldObject.Dispose();
        AllowDmxIn(oldObject.UniverseId, false);
    }

    private static void ApplyOptions(ArtNetOptions options)
    {
        ArtNetUniverseImplementation.SendDmxSync = options.SendDmxSync;
        ArtNetUniverseImplementation.UseOptimizedTiming = options.UseOptimizedTiming;
        ArtNetUniverseImplementation.ForceDmxBroadcast = options.ForceDmxBroadcast;
    }
}
