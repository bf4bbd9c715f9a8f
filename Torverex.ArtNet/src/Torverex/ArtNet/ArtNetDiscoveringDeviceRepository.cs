/*
 * Keeps the set of discovered Art-Net devices, creating one when a port hears a poll reply from an
 * unknown sender and deleting one when a port drops it. Each device's identifier is the sender IP
 * written as a decimal string, which Construct parses back into the unicast address. After a
 * reload or a deletion it rebuilds a per-universe map of the IPs of devices that output that
 * universe, then raises a change event.
 */
using System.Globalization;
using Torverex.ArtNet.Properties;
using Torverex.ArtNet.Protocol;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Dmx.ArtNet;
using Microsoft.Extensions.Logging;

namespace Torverex.ArtNet;

/// <summary>
/// Repository for ArtNet devices.
/// </summary>
[SingletonService(typeof(ArtNetDiscoveringDeviceRepository), typeof(DistributedRepository))]
public unsafe sealed class ArtNetDiscoveringDeviceRepository : ArtNetDeviceRepository<ArtNetDeviceImplementation>
{
    private readonly IMqttAccessor _mqttAccessor;
    private readonly ILogger _logger;

    /// <summary>
    /// Dictionary for each universe of the ip addresses for the devices that
    /// have the universe as output.
    /// </summary>
    internal IReadOnlyDictionary<ushort, IReadOnlyList<uint>> DevicesIPsPerUniverse { get; private set; } = new Dictionary<ushort, IReadOnlyList<uint>>();
    /// <summary>
    /// Raised only after DevicesIPsPerUniverse has been replaced.
    /// </summary>
    internal event EventHandler? DevicesIPsPerUniverseChanged;

    /// <inheritdoc />
    public ArtNetDiscoveringDeviceRepository(ILoggerFactory loggerFactory, IMqttAccessor mqttAccessor, InstanceRepositoryPool instanceRepositoryPool,
        IEnumerable<FunctionRepository> functionRepositories) : base(instanceRepositoryPool, functionRepositories, true) =>
            (_mqttAccessor, _logger) = (mqttAccessor, loggerFactory.CreateLogger(Resources.ArtNet_Logger));

    /// <summary>
    /// Clears the port link first, so the removed object no longer references the port.
    /// </summary>
    internal void DeleteDevice(ArtNetDeviceImplementation device)
    {
        device.Port = null;
        DeleteObject(device.Identifier);
    }

    /// <summary>
    /// Nodes whose style is controller are ignored, so only non-controller nodes become devices.
    /// </summary>
    internal void HandleUnknownPollReply(ArtNetPort port, ArtPollReply* reply, uint senderIp)
    {
        if (reply->Style == StyleCode.StController)
        {
            return;
        }

        // The identifier is the sender IP in invariant decimal form so Construct can parse it
        // back; a null result means no device was created and the reply is dropped.
        var knownObject = CreateObject("ArtNetDevice", senderIp.ToString(CultureInfo.InvariantCulture));
        if (knownObject is null)
        {
            return;
        }
        knownObject.Port = port;
        // The reply is handed to the new device before the port registers and logs it.
        knownObject.HandleReceivedMessage((byte*)reply, ArtPollReply.Size);
        port.HandleAddedDevice(knownObject);
    }

    /// <summary>
    /// Rebuilds the map from scratch, listing each device IP at most once per universe; e.g. device
    /// 10 outputting universes 1 and 2 plus device 11 outputting 1 give {1:[10,11], 2:[10]}. The
    /// finished map replaces the property in one assignment, so readers never see a half-built one.
    /// </summary>
    internal void UpdateOutputUniverses()
    {
        var devicesIPsPerUniverse = new Dictionary<ushort, IReadOnlyList<uint>>();

        foreach (var device in Objects)
        {
            foreach (var universe in device.OutputPortUniverses)
            {
                if (!devicesIPsPerUniverse.TryGetValue(universe, out var ipAddresses))
                {
                    ipAddresses = new List<uint>();
                    devicesIPsPerUniverse[universe] = ipAddresses;
                }
                // This cast holds because every list in this local map is created as List<uint>
                // just above.
                var ipAddressList = (List<uint>)ipAddresses;
                if (!ipAddressList.Contains(device.UnicastIp))
                {
                    ipAddressList.Add(device.UnicastIp);
                }
            }
        }

        DevicesIPsPerUniverse = devicesIPsPerUniverse;
        DevicesIPsPerUniverseChanged?.Invoke(this, EventArgs.Empty);
    }

    ///<inheritdoc/>
    protected override ArtNetDeviceImplementation? Construct(string type, string identifier)
    {
        // Identifiers that are not a decimal unsigned integer yield null, so no object is built.
        if (!uint.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ip))
        {
            return null;
        }
        return new ArtNetDeviceImplementation(this, _logger, _mqttAccessor, type, identifier, ip);
    }

    ///<inheritdoc/>
    protected override void OnObjectDeleted(ArtNetDeviceImplementation oldObject) => UpdateOutputUniverses();

    ///<inheritdoc/>
    protected override void OnReload() => UpdateOutputUniverses();
}
