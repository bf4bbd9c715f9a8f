/*
 * Represents one discovered Art-Net node. At construction it publishes the node's IP to MQTT under
 * a topic built from the owning repository name and the identifier. It also wires its name,
 * status, firmware, OEM and port-universe properties to forward their changes there. An
 * IP-programming reply is only logged, and a lifetime countdown lets the owning port age the node
 * out when it stops answering.
 */
using System.Net;

using Torverex.ArtNet.Properties;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Extensions;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Model.Dmx.ArtNet;
using Torverex.Fundamentals.Licensing;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace Torverex.ArtNet;

/// <summary>
/// Implementation of an ArtNet device.
/// </summary>
public sealed partial class ArtNetDeviceImplementation : ArtNetDevice
{
    private const int TtlDefault = 21;
    private readonly ILogger _logger;
    private readonly Dictionary<byte, (uint NetSubUniverse, uint Sync)> _inputUniverses = [];
    private readonly Dictionary<byte, (uint NetSubUniverse, uint Sync)> _outputUniverses = [];
    private byte _netSwitch;
    private byte _subSwitch;
    private int _ttl;

    internal ArtNetPort? Port { get; set; }

    /// <inheritdoc/>
    public ArtNetDeviceImplementation(DistributedRepository owner, ILogger logger, IMqttAccessor mqttAccessor, string type, string identifier, uint unicastIp) : base(owner, type, identifier, unicastIp)
    {
        _logger = logger;

        // Forward all properties to MQTT
        var deviceBaseTopic = $"{Owner.Name.ToSnakeCase()}/{identifier.ToSnakeCase()}";

        // The topic is the base topic plus /ip, and the payload is the dotted form of the unicast
        // address; it is published once here and nothing in this class republishes it.
        var ipAddressMessage = new MqttApplicationMessageBuilder()
            .WithTopic($"{deviceBaseTopic}/ip")
            .WithPayload(new IPAddress(unicastIp).ToString())
            .Build();
        // The publish task is discarded, so construction neither waits for nor observes a failed
        // publish.
        _ = mqttAccessor.PublishAsync(ipAddressMessage, LicensableFeatures.RuntimeCore);

        FirmwareVersionProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
        OemCodeProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
        StatusFlagsProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
        ShortNameProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
        LongNameProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);

        InputPortUniversesProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
        OutputPortUniversesProperty.ForwardChangesToMqtt(mqttAccessor, LicensableFeatures.RuntimeCore);
    }

    /// <inheritdoc/>
    [RemoteInvocable("HandleIpProgReply")]
    public override void HandleIpProgReply(uint ipAddress, uint subnetMask, byte status)
    {
        // Prefers the long name and falls back to the short name when it is blank; bit 0x40 of the
        // status byte is logged as a true/false flag.
        _logger.LogInformation(Resources.ArtNetIpProgReceived, string.IsNullOrWhiteSpace(LongName) ? ShortName : LongName, new IPAddress(ipAddress).ToString(), new IPAddress(subnetMask).ToString(), (status & 0x40) != 0);
    }

    /// <summary>
    /// Counts down and returns true while lifetime remains, and returns false once it is zero
    /// without going negative; e.g. from 2 it returns true, true, then false. ArtNetPort deletes
    /// the device when this returns false.
    /// </summary>
    internal bool DecrementLifetime()
    {
        if (_ttl <= 0)
        {
            return false;
        }
        _ttl--;
        return true;
    }
}
