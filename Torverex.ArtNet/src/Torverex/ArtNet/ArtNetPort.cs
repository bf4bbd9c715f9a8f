/*
 * Binds one Art-Net endpoint to a local UDP port on a network adapter. Received packets are
 * filtered by subnet and packet id, then polls are answered with a prepared reply, DMX data goes
 * to the universe repository, and other packets go to the known device at the sender IP. A poll
 * reply from an unknown IP asks the device repository to create a device. Each locally seen poll
 * also ages every device and drops those whose lifetime has run out, and disposal releases the
 * socket and buffers and removes all devices.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;

using Torverex.ArtNet.Protocol;
using Torverex.ArtNet.Properties;
using Torverex.Devices.Net;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.ArtNet;

sealed partial class ArtNetPort : IUdpPortCallback, IDisposable
{
    /// <summary>
    /// Eight-byte packet identifier, compared as one 64-bit value against received headers and
    /// written into outgoing polls.
    /// </summary>
    private const long Id = 0x0074654E2D747241;

    private readonly Unmanaged<SendBuffer> _artPollMessage;
    private readonly Unmanaged<SendBuffer> _artPollReplyMessage;
    private readonly ArtNetDiscoveringDeviceRepository _deviceRepository;
    /// <summary>
    /// Devices indexed by unicast IP; written when devices are added or lost, and read on every
    /// received packet.
    /// </summary>
    private readonly ConcurrentDictionary<uint, ArtNetDeviceImplementation> _devicesByIp;
    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly SockAddrIn _ipAddress;
    private readonly ILogger _logger;
    private readonly IDisposable? _optionsReloadToken;
    private readonly NativeUdpPort _udpPort;
    private readonly ArtNetUniverseImplementationRepository _universeRepository;
    private bool _isDisposed;
    private ArtNetOptions _options;

    public uint IpAddress { get; }
    public uint SubnetMask { get; }
    public uint SubnetBroadcast { get; }
    public ArtNetAdapterInfo AdapterInfo { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public unsafe void SendDiscoveryMessage() => _udpPort.SendMessage(_artPollMessage.Item);

    /// <summary>
    /// Any local packet with the OpPoll opcode, with no id check and no length check beyond the
    /// header, triggers a poll reply and one aging step for every device.
    /// </summary>
    public unsafe void HandleReceivedLocalMessage(byte* buffer, int receivedLength)
    {
        if (receivedLength < ArtPacketHeader.Size)
        {
            return;
        }
        var artPacketHeader = (ArtPacketHeader*)buffer;

        if (artPacketHeader->OpCode == ArtPacketOpCode.OpPoll)
        {
            _udpPort.SendMessage(_artPollReplyMessage.Item);

            // Iterates a snapshot so entries can be removed from the dictionary inside the loop.
            foreach (var device in _devicesByIp.Values.ToArray())
            {
                if (!device.DecrementLifetime())
                {
                    // Lost this device
                    _ = _devicesByIp.Remove(device.UnicastIp, out _);
                    _deviceRepository.DeleteDevice(device);

                    _logger.LogWarning(Resources.LostArtNetDevice, string.IsNullOrWhiteSpace(device.LongName) ? device.ShortName : device.LongName, new IPAddress(device.UnicastIp).ToString());
                }
            }
        }
    }

    public unsafe void HandleReceivedMessage(SockAddrIn* senderIp, byte* buffer, int receivedLength)
    {
        if (receivedLength < ArtPacketHeader.Size || ((senderIp->Addr.Addr & SubnetMask) != (IpAddress & SubnetMask)))
        {
            return;
        }
        var artPacketHeader = (ArtPacketHeader*)buffer;

        if (artPacketHeader->Id != Id)
        {
            return;
        }

        switch (artPacketHeader->OpCode)
        {
            case ArtPacketOpCode.OpPoll when receivedLength >= ArtPoll.Size:
                var artPoll = (ArtPoll*)buffer;
                // Only polls at protocol version 14 or higher get a reply; older ones are dropped
                // silently.
                if (artPoll->ProtVerLow >= 14)
                {
                    _udpPort.SendMessage(_artPollReplyMessage.Item);
                    return;
                }
                return;

            case ArtPacketOpCode.OpDmx when receivedLength >= ArtDmx.FixedPartSize:
                var artDmx = (ArtDmx*)buffer;
                // The length arrives high byte first; High 0x02 and Low 0x00 give 512.
                var dataLength = (ushort)((artDmx->LengthHigh << 8) | artDmx->LengthLow);
                // Also requires the whole announced payload to lie inside the received bytes
                // before the universe repository reads it.
                if (artDmx->ProtVerLow >= 14 && receivedLength >= ArtDmx.FixedPartSize + dataLength)
                {
                    _universeRepository.HandleDmxIn(artDmx);
                    return;
                }
                return;
        }

        // Reached by every other opcode, and also by OpPoll or OpDmx packets too short for their
        // case guard.
        if (_devicesByIp.TryGetValue(senderIp->Addr.Addr, out var device))
        {
            device.HandleReceivedMessage(buffer, receivedLength);
        }
        else if (artPacketHeader->OpCode == ArtPacketOpCode.OpPollReply && receivedLength >= ArtPollReply.Size)
        {
            // Only a full-size poll reply from an unknown sender leads to a new device.
            _deviceRepository.HandleUnknownPollReply(this, (ArtPollReply*)buffer, senderIp->Addr.Addr);
        }
    }

    public void SendDisconnectAll()
    {
    }

    ~ArtNetPort() => Dispose(false);

    public override string ToString() => $"ArtNet port for {new IPAddress(IpAddress)} on {AdapterInfo.Name}";

    public unsafe bool SendMessage(SendBuffer* buffer) => _udpPort.SendMessage(buffer);

    public unsafe bool SendMessageAsync(SendBuffer* buffer) => _udpPort.SendMessageAsync(buffer);

    /// <summary>
    /// The indexer overwrites any existing entry for the same IP.
    /// </summary>
    internal void HandleAddedDevice(ArtNetDeviceImplementation device)
    {
        _devicesByIp[device.UnicastIp] = device;
        _logger.LogInformation(Resources.FoundArtNetDevice, string.IsNullOrWhiteSpace(device.LongName) ? device.ShortName : device.LongName, new IPAddress(device.UnicastIp).ToString());
    }

    /// <summary>
    /// The flag turns repeated calls into no-ops. The socket is disposed before the unmanaged send
    /// buffers are freed, and devices are deleted from the repository on both the Dispose and
    /// finalizer paths; only the explicit path clears the dictionary.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        _instanceInformationProvider.InstanceNameChanged -= HandleInstanceNameChanged;

        var ip = new IPAddress(_udpPort.IpAddress).ToString();
        _logger.LogWarning(Resources.DisablingArtNetPort, ip.ToString(), AdapterInfo.Name);
        _udpPort.Dispose();

        _isDisposed = true;
        _optionsReloadToken?.Dispose();

        _artPollMessage.Dispose();
        _artPollReplyMessage.Dispose();


        foreach (var device in _devicesByIp.Values)
        {
            _logger.LogWarning(Resources.LostArtNetDevice, string.IsNullOrWhiteSpace(device.LongName) ? device.ShortName : device.LongName, new IPAddress(device.UnicastIp).ToString());
            _deviceRepository.DeleteDevice(device);
        }

        if (disposing)
        {
            _devicesByIp.Clear();
        }
    }

    /// <summary>
    /// Protocol version 14 matches the minimum this port accepts on received polls and DMX.
    /// </summary>
    private static unsafe void PreparePollMessage(ArtPoll* artPoll)
    {
        artPoll->Id = Id;
        artPoll->OpCode = ArtPacketOpCode.OpPoll;
        artPoll->ProtVerLow = 14;
        artPoll->TalkToMe = 2; // Any changes in ArtPollReply data
        artPoll->Priority = 0x40; // DpHigh
    }
}
