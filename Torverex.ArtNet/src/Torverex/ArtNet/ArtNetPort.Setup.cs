using System.Net;
using System.Text;

using Torverex.ArtNet.Protocol;
using Torverex.ArtNet.Properties;
using Torverex.Devices.Net;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.ArtNet;

sealed partial class ArtNetPort
{
    /// <summary>
    /// The UDP port of Art-Net (0x1936), for sending and receiving alike.
    /// </summary>
    internal const ushort ArtNetUdpPort = 6454;

    /// <summary>
    /// Protocol version sent in every packet.
    /// </summary>
    internal const byte ProtocolVersion = 14;

    /// <summary>
    /// Opens the Art-Net port on one local address: prepares the poll and poll reply messages for
    /// the subnet broadcast address, then opens the UDP port 6454, whose receive thread sends the
    /// first poll.
    /// </summary>
    /// <param name="ipAddress">The local address (network byte order, port not used).</param>
    /// <param name="subnetMask">The subnet mask of the local address (network byte order).</param>
    public unsafe ArtNetPort(ILogger logger, IInstanceInformationProvider instanceInformationProvider, IOptionsMonitor<ArtNetOptions> options,
        ArtNetDiscoveringDeviceRepository deviceRepository, ArtNetUniverseImplementationRepository universeRepository, ArtNetAdapterInfo adapterInfo,
        SockAddrIn ipAddress, SockAddrIn subnetMask)
    {
        _logger = logger;
        _instanceInformationProvider = instanceInformationProvider;
        _deviceRepository = deviceRepository;
        _universeRepository = universeRepository;
        _devicesByIp = new();
        _ipAddress = ipAddress;
        AdapterInfo = adapterInfo;

        IpAddress = ipAddress.Addr.Addr;
        SubnetMask = subnetMask.Addr.Addr;
        SubnetBroadcast = IpAddress | ~SubnetMask;

        _options = options.CurrentValue;
        _optionsReloadToken = options.OnChange(HandleOptionsChanged);

        _artPollMessage = new Unmanaged<SendBuffer>(1);
        _artPollMessage.Item->Receiver = new SockAddrIn(new InAddr(SubnetBroadcast), HostToNetwork(ArtNetUdpPort));
        _artPollMessage.Item->UsedLength = ArtPoll.Size;
        PreparePollMessage((ArtPoll*)_artPollMessage.Item->Buffer);

        _artPollReplyMessage = new Unmanaged<SendBuffer>(1);
        _artPollReplyMessage.Item->Receiver = new SockAddrIn(new InAddr(SubnetBroadcast), HostToNetwork(ArtNetUdpPort));
        _artPollReplyMessage.Item->UsedLength = ArtPollReply.Size;
        PreparePollReplyMessage();

        _instanceInformationProvider.InstanceNameChanged += HandleInstanceNameChanged;

        _logger.LogInformation(Resources.EnablingArtNetPort, new IPAddress(IpAddress).ToString(), AdapterInfo.Name);
        // Opened last: the receive thread starts at once and sends the first poll.
        _udpPort = NativeUdpPort.Create(logger, this, ipAddress, subnetMask, ArtNetUdpPort, AdapterInfo.Name);
    }

    /// <summary>
    /// Converts a port number to network byte order.
    /// </summary>
    internal static ushort HostToNetwork(ushort port) => (ushort)IPAddress.HostToNetworkOrder((short)port);

    /// <summary>
    /// Writes the packet ID, opcode and protocol version that every packet starts with.
    /// </summary>
    internal static unsafe void PrepareHeader(byte* buffer, ArtPacketOpCode opCode)
    {
        var header = (ArtPacketHeader*)buffer;
        header->Id = Id;
        header->OpCode = opCode;
        // Byte 10 and 11 hold the protocol version (high byte first) in every packet but the
        // poll reply.
        if (opCode != ArtPacketOpCode.OpPollReply)
        {
            buffer[10] = 0;
            buffer[11] = ProtocolVersion;
        }
    }

    /// <summary>
    /// Copies the ASCII text into a fixed, zero-terminated name field; null leaves it empty.
    /// </summary>
    internal static unsafe void WriteName(byte* field, int fieldLength, string? name)
    {
        new Span<byte>(field, fieldLength).Clear();
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        var bytes = Encoding.ASCII.GetBytes(name);
        bytes.AsSpan(0, Math.Min(bytes.Length, fieldLength - 1)).CopyTo(new Span<byte>(field, fieldLength));
    }

    /// <summary>
    /// Reads a zero-terminated ASCII name field.
    /// </summary>
    internal static unsafe string ReadName(byte* field, int fieldLength)
    {
        var span = new ReadOnlySpan<byte>(field, fieldLength);
        var end = span.IndexOf((byte)0);
        return Encoding.ASCII.GetString(end < 0 ? span : span[..end]).Trim();
    }

    private void HandleOptionsChanged(ArtNetOptions options)
    {
        _options = options;
        PreparePollReplyMessage();
    }

    private void HandleInstanceNameChanged(object? sender, EventArgs e) => PreparePollReplyMessage();

    /// <summary>
    /// Fills the reply this controller gives to polls: its address, OEM code and names (from the
    /// options, else the instance name), no DMX ports, style controller.
    /// </summary>
    private unsafe void PreparePollReplyMessage()
    {
        var reply = (ArtPollReply*)_artPollReplyMessage.Item->Buffer;
        new Span<byte>(reply, ArtPollReply.Size).Clear();

        PrepareHeader((byte*)reply, ArtPacketOpCode.OpPollReply);
        reply->IpAddress = IpAddress;
        reply->Port = ArtNetUdpPort;
        reply->OemHigh = (byte)(_options.OemCode >> 8);
        reply->OemLow = (byte)_options.OemCode;
        WriteName(reply->ShortName, ArtPollReply.ShortNameLength, string.IsNullOrWhiteSpace(_options.ShortName) ? _instanceInformationProvider.InstanceName : _options.ShortName);
        WriteName(reply->LongName, ArtPollReply.LongNameLength, string.IsNullOrWhiteSpace(_options.LongName) ? _instanceInformationProvider.InstanceName : _options.LongName);
        reply->Style = StyleCode.StController;

        var mac = AdapterInfo.MacAddress.GetAddressBytes();
        for (var i = 0; i < Math.Min(mac.Length, 6); i++)
        {
            reply->Mac[i] = mac[i];
        }

        reply->BindIp = IpAddress;
        reply->BindIndex = 1;
        // Supports 15-bit port-addresses (Art-Net 3 and later).
        reply->Status2 = 0x08;
    }
}
