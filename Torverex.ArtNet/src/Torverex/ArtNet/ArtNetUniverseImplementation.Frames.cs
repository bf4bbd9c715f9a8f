using Torverex.ArtNet.Protocol;
using Torverex.Devices.Dmx;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.Fundamentals.Memory;

namespace Torverex.ArtNet;

public sealed partial class ArtNetUniverseImplementation
{
    private byte _sequence;

    /// <summary>
    /// Creates the universe with its ring of ArtDmx buffers and its ArtSync message.
    /// </summary>
    /// <param name="dmxFunctionRepository">Told about every change of the DMX setup; null when no DMX output runs.</param>
    public unsafe ArtNetUniverseImplementation(DistributedRepository owner, DmxFunctionRepository? dmxFunctionRepository, string type, string identifier)
        : base(owner, type, identifier)
    {
        _dmxFunctionRepository = dmxFunctionRepository;

        _dmxUniverses = new[] { UniverseId };
        _dmxSendLength = new[] { Math.Clamp(DataLength, 0, ArtDmx.MaxDataLength) };
        _isConfiguredAsInput = new[] { IsInput };

        _dmxBuffers = new DmxFrameData[RingBufferSize];
        for (var i = 0; i < _dmxBuffers.Length; i++)
        {
            _dmxBuffers[i] = new DmxFrameData();
            _dmxBuffers[i].DmxOutputBuffer.Item->Receiver = new SockAddrIn(new InAddr(0), ArtNetPort.HostToNetwork(ArtNetPort.ArtNetUdpPort));
            ArtNetPort.PrepareHeader(_dmxBuffers[i].DmxOutputBuffer.Item->Buffer, ArtPacketOpCode.OpDmx);
        }
        for (var i = 0; i < _dmxBuffers.Length; i++)
        {
            _dmxBuffers[i].Next = _dmxBuffers[(i + 1) % _dmxBuffers.Length];
        }
        _nextBufferToFill = _dmxBuffers[0];
        _nextBufferToSend = _dmxBuffers[0];

        _syncFrame = new Unmanaged<SendBuffer>(1);
        _syncFrame.Item->Receiver = new SockAddrIn(new InAddr(0), ArtNetPort.HostToNetwork(ArtNetPort.ArtNetUdpPort));
        _syncFrame.Item->UsedLength = ArtSync.Size;
        ArtNetPort.PrepareHeader(_syncFrame.Item->Buffer, ArtPacketOpCode.OpSync);
    }

    /// <summary>
    /// Queues one frame of the universe as an ArtDmx packet to be sent at <paramref name="timestamp"/>
    /// by <see cref="ProcessNextTick"/>, followed by an ArtSync when sync is on. False when the frame
    /// could not be queued (no port, input universe, no credit or the ring is full).
    /// </summary>
    /// <param name="data">The DMX data of all universes of the frame.</param>
    /// <param name="portDataOffsets">The offset of this universe's data in <paramref name="data"/>.</param>
    /// <param name="startBytes">The start byte per port; ArtDmx carries start byte 0 only.</param>
    /// <param name="timestamp">The time in microseconds the frame is to be output.</param>
    /// <param name="frameId">The id of the frame.</param>
    public unsafe bool ScheduleNextFrame(byte* data, int[] portDataOffsets, byte[] startBytes, long timestamp, uint frameId)
    {
        _isFrameScheduling = true;
        try
        {
            if (_isDisposed || !HasCredit || _isConfiguredAsInput[0] || _dmxUniverses[0] < 0)
            {
                return false;
            }

            var port = Port ?? DefaultPort;
            if (port == null)
            {
                return false;
            }

            if (startBytes != null && startBytes.Length > 0 && startBytes[0] != 0)
            {
                return false;
            }

            // With optimized timing a universe sends at most one frame per minimum frame time.
            if (UseOptimizedTiming && _lastTimestamp != 0 && timestamp - _lastTimestamp < MinimumFrameTime)
            {
                return true;
            }

            var frame = _nextBufferToFill;
            if (frame.IsReadyToSend)
            {
                // The ring is full: the sender has not caught up.
                return false;
            }

            var buffer = frame.DmxOutputBuffer.Item;
            buffer->Receiver.Addr.Addr = ForceDmxBroadcast || ResolvedOutputIp == 0 ? port.SubnetBroadcast : ResolvedOutputIp;
            buffer->UsedLength = FillDmx(buffer->Buffer, _dmxUniverses[0], 0, data + portDataOffsets[0], _dmxSendLength[0], NextSequence());

            frame.Timestamp = timestamp;
            frame.SyncTimestamp = SendDmxSync ? timestamp + SyncTimestampDistance : 0;
            frame.DataSent = false;
            _lastTimestamp = timestamp;
            // Set last: from here on the sending side owns the buffer.
            frame.IsReadyToSend = true;
            _nextBufferToFill = frame.Next;
            return true;
        }
        finally
        {
            _isFrameScheduling = false;
        }
    }

    /// <summary>
    /// Sends one frame with the given start byte at once, as ArtDmx for start byte 0 and as ArtNzs
    /// otherwise.
    /// </summary>
    [RemoteInvocable("SendCustomDmx")]
    public override unsafe void SendCustomDmx(byte startByte, byte[] data)
    {
        var port = Port ?? DefaultPort;
        if (_isDisposed || port == null || _dmxUniverses[0] < 0 || data == null)
        {
            return;
        }

        using var message = new Unmanaged<SendBuffer>(1);
        message.Item->Receiver = new SockAddrIn(new InAddr(ForceDmxBroadcast || ResolvedOutputIp == 0 ? port.SubnetBroadcast : ResolvedOutputIp), ArtNetPort.HostToNetwork(ArtNetPort.ArtNetUdpPort));
        ArtNetPort.PrepareHeader(message.Item->Buffer, startByte == 0 ? ArtPacketOpCode.OpDmx : ArtPacketOpCode.OpNzs);
        fixed (byte* dataPointer = data)
        {
            message.Item->UsedLength = FillDmx(message.Item->Buffer, _dmxUniverses[0], startByte, dataPointer, Math.Min(data.Length, ArtDmx.MaxDataLength), NextSequence());
        }
        port.SendMessage(message.Item);
    }

    /// <summary>
    /// Writes sequence, port-address, length and data of an ArtDmx (or ArtNzs) packet whose header
    /// is already set and returns the packet length. The length is made even, as Art-Net asks.
    /// </summary>
    /// <param name="startByte">0 for ArtDmx; the start code of an ArtNzs packet otherwise (written in place of the physical port).</param>
    internal static unsafe int FillDmx(byte* buffer, int portAddress, byte startByte, byte* data, int length, byte sequence)
    {
        var artDmx = (ArtDmx*)buffer;
        var sendLength = Math.Clamp(length + (length & 1), 2, ArtDmx.MaxDataLength);

        artDmx->Sequence = sequence;
        artDmx->Physical = startByte;
        artDmx->SubUni = (byte)portAddress;
        artDmx->Net = (byte)((portAddress >> 8) & 0x7f);
        artDmx->LengthHigh = (byte)(sendLength >> 8);
        artDmx->LengthLow = (byte)sendLength;

        var target = new Span<byte>(artDmx->Data, sendLength);
        target.Clear();
        if (length > 0)
        {
            new ReadOnlySpan<byte>(data, Math.Min(length, sendLength)).CopyTo(target);
        }
        return ArtDmx.FixedPartSize + sendLength;
    }

    /// <summary>
    /// Counts 1 to 255; 0 is left out because it switches the receiver's sequence check off.
    /// </summary>
    private byte NextSequence()
    {
        _sequence = (byte)(_sequence == 255 ? 1 : _sequence + 1);
        return _sequence;
    }
}
