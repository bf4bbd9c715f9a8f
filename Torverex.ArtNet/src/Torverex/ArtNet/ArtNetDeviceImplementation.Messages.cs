using Torverex.ArtNet.Protocol;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.Fundamentals.Memory;

namespace Torverex.ArtNet;

public sealed partial class ArtNetDeviceImplementation
{
    /// <summary>
    /// Counts the poll replies handled; entries of a bind index that a reply does not confirm are
    /// dropped.
    /// </summary>
    private uint _replyCount;

    /// <summary>
    /// Handles a packet of this device: a poll reply refreshes its lifetime, names, versions and
    /// port universes; an IP programming reply is passed on to every instance.
    /// </summary>
    internal unsafe void HandleReceivedMessage(byte* buffer, int receivedLength)
    {
        var header = (ArtPacketHeader*)buffer;

        switch (header->OpCode)
        {
            case ArtPacketOpCode.OpPollReply when receivedLength >= ArtPollReply.Size:
                HandlePollReply((ArtPollReply*)buffer);
                return;

            case ArtPacketOpCode.OpIpProgReply when receivedLength >= ArtIpProgReply.Size:
                var ipProgReply = (ArtIpProgReply*)buffer;
                base.HandleIpProgReply(ipProgReply->ProgIp, ipProgReply->ProgSubnetMask, ipProgReply->Status);
                return;
        }
    }

    /// <summary>
    /// Sends an ArtIpProg to the device.
    /// </summary>
    [RemoteInvocable("SendIpProgMessage")]
    public override unsafe void SendIpProgMessage(byte command, uint ipAddress, uint subnetMask)
    {
        SendToDevice(ArtIpProg.Size, buffer =>
        {
            ArtNetPort.PrepareHeader(buffer, ArtPacketOpCode.OpIpProg);
            var ipProg = (ArtIpProg*)buffer;
            ipProg->Command = command;
            ipProg->ProgIp = ipAddress;
            ipProg->ProgSubnetMask = subnetMask;
            ipProg->ProgPortHigh = ArtNetPort.ArtNetUdpPort >> 8;
            ipProg->ProgPortLow = unchecked((byte)ArtNetPort.ArtNetUdpPort);
        });
    }

    /// <summary>
    /// Sends an ArtAddress to the device; the values are sent as given.
    /// </summary>
    [RemoteInvocable("SendAddressMessage")]
    public override unsafe void SendAddressMessage(byte bindIndex, byte netSwitch = 0x7f, byte subSwitch = 0x7f, string shortName = null,
        string longName = null, uint swIn = 0x7f7f7f7f, uint swOut = 0x7f7f7f7f, byte command = 0)
    {
        SendToDevice(ArtAddress.Size, buffer =>
        {
            ArtNetPort.PrepareHeader(buffer, ArtPacketOpCode.OpAddress);
            var address = (ArtAddress*)buffer;
            address->NetSwitch = netSwitch;
            address->BindIndex = bindIndex;
            ArtNetPort.WriteName(address->ShortName, ArtPollReply.ShortNameLength, shortName);
            ArtNetPort.WriteName(address->LongName, ArtPollReply.LongNameLength, longName);
            // Port 1 is the lowest byte of swIn and swOut.
            for (var i = 0; i < ArtPollReply.MaxPorts; i++)
            {
                address->SwIn[i] = (byte)(swIn >> (8 * i));
                address->SwOut[i] = (byte)(swOut >> (8 * i));
            }
            address->SubSwitch = subSwitch;
            address->Command = command;
        });
    }

    /// <summary>
    /// Sends one frame of the universe to the device: ArtDmx for start byte 0, ArtNzs otherwise.
    /// </summary>
    [RemoteInvocable("SendCustomDmx")]
    public override unsafe void SendCustomDmx(ushort universe, byte startByte, byte[] data)
    {
        if (data == null)
        {
            return;
        }

        SendToDevice(SendBuffer.BufferSize, buffer =>
        {
            ArtNetPort.PrepareHeader(buffer, startByte == 0 ? ArtPacketOpCode.OpDmx : ArtPacketOpCode.OpNzs);
            fixed (byte* dataPointer = data)
            {
                return ArtNetUniverseImplementation.FillDmx(buffer, universe, startByte, dataPointer, Math.Min(data.Length, ArtDmx.MaxDataLength), 0);
            }
        });
    }

    private unsafe delegate void PacketWriter(byte* buffer);

    private unsafe delegate int SizedPacketWriter(byte* buffer);

    private unsafe void SendToDevice(int size, PacketWriter writePacket) => SendToDevice(size, buffer =>
    {
        writePacket(buffer);
        return size;
    });

    /// <summary>
    /// Writes a packet into a cleared buffer and sends it to the device's address through the port
    /// it was found on; nothing is sent while the device has no port.
    /// </summary>
    private unsafe void SendToDevice(int size, SizedPacketWriter writePacket)
    {
        var port = Port;
        if (port == null)
        {
            return;
        }

        using var message = new Unmanaged<SendBuffer>(1);
        message.Item->Receiver = new SockAddrIn(new InAddr(UnicastIp), ArtNetPort.HostToNetwork(ArtNetPort.ArtNetUdpPort));
        message.Item->UsedLength = writePacket(message.Item->Buffer);
        port.SendMessage(message.Item);
    }

    private unsafe void HandlePollReply(ArtPollReply* reply)
    {
        _ttl = TtlDefault;
        _replyCount++;

        _netSwitch = (byte)(reply->NetSwitch & 0x7f);
        _subSwitch = (byte)(reply->SubSwitch & 0x0f);

        FirmwareVersionProperty.Value = (ushort)((reply->VersInfoHigh << 8) | reply->VersInfoLow);
        OemCodeProperty.Value = (ushort)((reply->OemHigh << 8) | reply->OemLow);
        StatusFlagsProperty.Value = reply->Status1;
        ShortNameProperty.Value = ArtNetPort.ReadName(reply->ShortName, ArtPollReply.ShortNameLength);
        LongNameProperty.Value = ArtNetPort.ReadName(reply->LongName, ArtPollReply.LongNameLength);

        // A node with several bind indices sends one reply per index, each with up to four ports.
        var bindIndex = Math.Max((int)reply->BindIndex, 1);
        var firstPort = (bindIndex - 1) * ArtPollReply.MaxPorts;
        var portCount = Math.Min((reply->NumPortsHigh << 8) | reply->NumPortsLow, ArtPollReply.MaxPorts);
        var baseAddress = (uint)((_netSwitch << 8) | (_subSwitch << 4));

        for (var i = 0; i < portCount && firstPort + i <= byte.MaxValue; i++)
        {
            var portIndex = (byte)(firstPort + i);
            // Bit 6: the port can input onto Art-Net; bit 7: it can output from Art-Net.
            if ((reply->PortTypes[i] & 0x40) != 0)
            {
                _inputUniverses[portIndex] = (baseAddress | (uint)(reply->SwIn[i] & 0x0f), _replyCount);
            }
            if ((reply->PortTypes[i] & 0x80) != 0)
            {
                _outputUniverses[portIndex] = (baseAddress | (uint)(reply->SwOut[i] & 0x0f), _replyCount);
            }
        }

        RemoveUnconfirmedPorts(_inputUniverses, firstPort);
        RemoveUnconfirmedPorts(_outputUniverses, firstPort);

        var inputUniverses = _inputUniverses.Values.Select(u => (ushort)u.NetSubUniverse).Distinct().OrderBy(u => u).ToArray();
        var outputUniverses = _outputUniverses.Values.Select(u => (ushort)u.NetSubUniverse).Distinct().OrderBy(u => u).ToArray();
        var outputsChanged = !outputUniverses.SequenceEqual(OutputPortUniverses.OrderBy(u => u));

        if (!inputUniverses.SequenceEqual(InputPortUniverses.OrderBy(u => u)))
        {
            InputPortUniversesProperty.UpdateValue(inputUniverses);
        }
        if (outputsChanged)
        {
            OutputPortUniversesProperty.UpdateValue(outputUniverses);
        }
        Commit();

        if (outputsChanged)
        {
            ((ArtNetDiscoveringDeviceRepository)Owner).UpdateOutputUniverses();
        }
    }

    /// <summary>
    /// Drops the ports of the reply's bind index that the reply did not list.
    /// </summary>
    private void RemoveUnconfirmedPorts(Dictionary<byte, (uint NetSubUniverse, uint Sync)> universes, int firstPort)
    {
        foreach (var (portIndex, universe) in universes.ToArray())
        {
            if (portIndex >= firstPort && portIndex < firstPort + ArtPollReply.MaxPorts && universe.Sync != _replyCount)
            {
                universes.Remove(portIndex);
            }
        }
    }
}
