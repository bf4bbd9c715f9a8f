/*
 * Sends DMX to a legacy ENet2 device whose encryption, encryption scheme, sync-frame need and epix
 * support come from the device-type lookup. ScheduleUpdate packs standard ports in pairs into DMX
 * data messages, encrypting them when required, and splits epix ports into chunks. It then
 * schedules everything as one message or as a numbered segmented session with staggered times.
 * FinalizeUpdates must follow for sync devices: it closes that session with a sync message and
 * advances the session number. RDM requests go out as RDM frames, and RDM responses raised by the
 * driver event are forwarded to listeners.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX
{
    /// <summary>
    ///     Represents the DMX interface for an ENet2 device.
    /// </summary>
    internal sealed class ENet2DmxInterfaceLegacy : ENetDmxInterface
    {
        #region CONSTANTS

        private const long SendLatency = 500;
        private const long MinimumSpread = 500;
        /// <summary>
        /// Width of the window ending at each message's scheduled time.
        /// </summary>
        private const long Jitter = 4000;
        /// <summary>
        /// Gap between consecutive messages of one update.
        /// </summary>
        private const long Spread = 750;
        private const long ProcessingTime = 3000;
        private const long MinDmxUpdateInterval = 28571;

        #endregion CONSTANTS

        #region FIELDS

        private readonly ENet2FunctionalInterfaceAssistantLegacy _assistant;
        private readonly ENet2DeviceArgs _deviceProperties;
        /// <summary>
        /// The two-slot arrays describe the pair of standard frames currently being packed, indexed
        /// by the slot counter n.
        /// </summary>
        private readonly ushort[] _dstUniverses = new ushort[2];
        /// <summary>
        /// Per-port 512-byte payloads for standard frames, holding either ciphertext or a plain
        /// copy.
        /// </summary>
        private readonly byte[][] _encrypted;
        private readonly List<IENet2ManagedMessage> _enetMsgs = new List<IENet2ManagedMessage>();
        private readonly ushort[] _frameLengths = new ushort[2];
        /// <summary>
        /// Indexed by port and rounded up to an even length, e.g. 3 ports give 4 entries; entries
        /// point into _encrypted.
        /// </summary>
        private readonly byte[][] _frameData;
        private readonly ENetDmxFrametypes[] _frameTypes = new ENetDmxFrametypes[2];
        private readonly byte[] _frameStartBytes;
        private readonly byte[][] _defaultDmxData;
        private readonly uint[] _keys = new uint[2];
        private readonly ushort[] _srcUniverses = new ushort[2];
        /// <summary>
        /// Scratch buffer where each standard port's data is truncated or zero-padded to 512 bytes.
        /// </summary>
        private readonly byte[] _unencrypted = new byte[512];
        private long _lastUpdate;
        /// <summary>
        /// Session number for segmented messages; only FinalizeUpdates advances it.
        /// </summary>
        private uint _sessionNumber;
        /// <summary>
        /// Segment count of the last session, including the sync slot when one is required.
        /// </summary>
        private ushort _lastFrameCount;

        #endregion FIELDS

        #region CONSTRUCTORS

        /// <summary>
        ///     Initializes a new instance of <see cref="ENet2DmxInterfaceLegacy"/>.
        /// </summary>
        /// <param name="device">The device that this <see cref="ENet2DmxInterfaceLegacy"/> is associated with.</param>
        /// <param name="driver">The <see cref="LiveENet2InterfaceLegacy"/> that manages this <see cref="ENet2DmxInterfaceLegacy"/>.</param>
        /// <param name="sympholightRdmManager">Associated RDM manager.</param>
        public ENet2DmxInterfaceLegacy(ISystemDevice device, LiveENet2InterfaceLegacy driver, SympholightRdmManager sympholightRdmManager)
            : base(device, driver, sympholightRdmManager)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }
            // Allocate memory for buffers
            _frameData = new byte[((NumPorts + 1) / 2) * 2][]; // Round up to an even number
            _frameStartBytes = new byte[2];
            _encrypted = new byte[_frameData.Length][];
            for (int i = 0; i < _encrypted.Length; i++)
            {
                _encrypted[i] = new byte[512];
            }

            _defaultDmxData = new byte[NumPorts][];
            for (int i = 0; i < _defaultDmxData.Length; i++)
            {
                // 512 * 6 = 3072 bytes, the epix maximum; standard ports use only the first 512.
                _defaultDmxData[i] = new byte[512 * 6];
            }

            // Acquire resources
            _assistant = new ENet2FunctionalInterfaceAssistantLegacy(driver);
            // Unknown device types get the default args: encryption with the old scheme, no sync
            // frame and no epix.
            _deviceProperties = ENet2DevicePropertyMapping.GetDeviceProperties(device.Type);

            // Create references
            UniqueId = new Contracts.Internal.Interfaces.Rdm.RdmUniqueId(0x452A);

            // Subscribe to events
            driver.ENet2MessageReceived += HandleManagedENetDeviceMessageReceived;
        }

        #endregion CONSTRUCTORS

        #region METHODS

        #region Override OnDispose Method
        protected override void OnDispose()
        {
            if (LiveInterface is LiveENet2InterfaceLegacy liveEnetInterface)
            {
                // Detaches the RDM response handler so the driver no longer calls into a disposed
                // interface.
                liveEnetInterface.ENet2MessageReceived -= HandleManagedENetDeviceMessageReceived;
            }

            _assistant.Dispose();
        }

        #endregion

        #region Implement DmxInterface

        /// <inheritdoc />
        public override Contracts.Internal.Interfaces.Rdm.RdmUniqueId UniqueId { get; }

        /// <inheritdoc />
        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            if (dmxData == null)
            {
                return;
            }

            // Copies only the overlap of both arrays and of each buffer, leaving any remaining
            // default bytes unchanged.
            for (int i = 0, n = Math.Min(dmxData.Length, _defaultDmxData.Length); i < n; i++)
            {
                if (dmxData[i] != null)
                {
                    Buffer.BlockCopy(dmxData[i], 0, _defaultDmxData[i], 0, Math.Min(dmxData[i].Length, _defaultDmxData[i].Length));
                }
            }
        }

        /// <inheritdoc />
        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
        {
            var numPorts = NumPorts;

            // The mapping must have exactly one entry per port, or nothing is sent.
            if (portMapping.Length != numPorts)
            {
                return false;
            }

            // Snapshot taken so every port is throttled against the previous update. Otherwise the
            // first port to set _lastUpdate would make later ports see an elapsed time of 0 and be
            // skipped.
            var lastUpdate = _lastUpdate;

            // Get an instance of this device
            if (_assistant.PrepareSendMessage(out RemoteENet2DeviceLegacy enetDevice, true) != FunctionalInterfacePrepareSendMessageResult.Success)
            {
                return false;
            }

            try
            {
                _enetMsgs.Clear();
                _frameStartBytes[0] = 0;
                _frameStartBytes[1] = 0;
                var n = 0;
                // Standard frames use Standard when encrypted and Raw otherwise; epix chunks get
                // their own type.
                _frameTypes[0] = _frameTypes[1] = GetFrameType();

                for (int i = 0; i < numPorts; i++)
                {
                    byte[] data = null;
                    var outputIndex = portMapping[i];
                    if (outputIndex >= 0 && outputIndex < dmxData.Length)
                    {
                        data = dmxData[outputIndex];
                    }

                    if (data == null)
                    {
                        data = _defaultDmxData[i];
                    }

                    if (data == null)
                    {
                        continue;
                    }

                    var dataLen = (ushort)data.Length;
                    // Empty buffers produce no frame.
                    if (dataLen <= 0)
                    {
                        continue;
                    }

                    var srcUni = (ushort)outputIndex;
                    // A port is sent as epix only when it is an epix port and the device supports
                    // epix; otherwise it is a standard frame.
                    var isEpix = IsEpixPort(i) && _deviceProperties.SupportsEpix;
                    if (!isEpix)
                    {
                        if (dataLen > 512)
                        {
                            // Standard frames carry at most 512 slots.
                            dataLen = 512;
                        }

                        // With lastUpdate 100000 and outputTime 120000, 20000 < 28571, so this
                        // port is skipped for this update.
                        if (outputTime - lastUpdate < MinDmxUpdateInterval)
                        {
                            continue;
                        }

                        _lastUpdate = outputTime;

                        Buffer.BlockCopy(data, 0, _unencrypted, 0, dataLen);

                        // The tail is zeroed, e.g. bytes 200 to 511 for 200 bytes of data, while
                        // the frame length stays 200.
                        for (var j = dataLen; j < 512; ++j)
                        {
                            _unencrypted[j] = 0;
                        }

                        if (_deviceProperties.UsesDmxEncryption)
                        {
                            _frameData[i] = _encrypted[i];
                            if (_deviceProperties.IsNewEncryption)
                            {
                                // The device encrypts into this port's buffer and returns the key,
                                // which is stored in the current slot.
                                _keys[n] = enetDevice.EncryptFrameDataNew(_unencrypted, _encrypted[i]);
                            }
                            else
                            {
                                _keys[n] = enetDevice.EncryptFrameData(_unencrypted, _encrypted[i]);
                            }
                        }
                        else
                        {
                            // Each port keeps its own copy, since the next port overwrites
                            // _unencrypted before the pair is built.
                            Buffer.BlockCopy(_unencrypted, 0, _encrypted[i], 0, 512);
                            _frameData[i] = _encrypted[i];
                        }

                        // The start byte is looked up by source universe, the mapped index, rather
                        // than by port.
                        _frameStartBytes[n] = srcUni < startBytes.Length ? startBytes[srcUni] : (byte)0;
                        _frameLengths[n] = dataLen;
                        // The destination universe is the port index, and message creation later
                        // uses it to find this port's buffer in _frameData.
                        _dstUniverses[n] = (ushort)i;
                        _srcUniverses[n] = srcUni;

                        n++;
                        // A full pair becomes one DMX data message and the slot counter resets.
                        if (n == 2)
                        {
                            var enetMsg = ENet2MessageCreator.CreateENetDmxData(_frameData[_dstUniverses[0]], _frameData[_dstUniverses[1]], _keys[0], _keys[1],
                                ENetDmxDataFlags.Standard, _frameTypes[0], _frameTypes[1],
                                _frameStartBytes[0], _frameStartBytes[1], _srcUniverses[0], _srcUniverses[1],
                                _dstUniverses[0], _dstUniverses[1], _frameLengths[0], _frameLengths[1],
                                0, 1, frameId);
                            // Each message holds an extra reference until it is released after
                            // scheduling.
                            enetMsg.AddReference();
                            _enetMsgs.Add(enetMsg);
                            n = 0;
                        }
                    }
                    else
                    {
                        // Epix data of up to 1024 bytes is sent on every update; larger data only
                        // once the interval since the snapshot has elapsed.
                        if (dataLen <= 1024 || outputTime - lastUpdate >= MinDmxUpdateInterval)
                        {
                            _lastUpdate = outputTime;  // Last update for all ports is updated per frame, not per port
                            PrepareEpixFrame(_enetMsgs, i, data, srcUni, frameId);
                        }
                    }
                }

                // One standard frame is left unpaired, so it is sent alone with the second slot
                // emptied.
                if (n == 1)
                {
                    // The lone frame's buffer is taken before the second slot is cleared.
                    var loneFrame = _frameData[_dstUniverses[0]];
                    _frameTypes[1] = ENetDmxFrametypes.None;
                    _frameData[1] = null;
                    _dstUniverses[1] = 0;
                    _srcUniverses[1] = 0;
                    _keys[1] = 0;
                    _frameLengths[1] = 0;

                    var enetMsg = ENet2MessageCreator.CreateENetDmxData(loneFrame, null, _keys[0], _keys[1],
                        ENetDmxDataFlags.Standard, _frameTypes[0], _frameTypes[1],
                        _frameStartBytes[0], _frameStartBytes[1], _srcUniverses[0], _srcUniverses[1],
                        _dstUniverses[0], _dstUniverses[1], _frameLengths[0], _frameLengths[1],
                        0, 1, frameId);
                    enetMsg.AddReference();
                    _enetMsgs.Add(enetMsg);
                }

                var count = _enetMsgs.Count;
                // Messages are spread back from outputTime. With 3 messages they go at outputTime
                // - 5000, - 4250 and - 3500.
                var localTime = outputTime - ProcessingTime - SendLatency - Spread * (count - 1);

                if (_deviceProperties.RequiresSyncFrame)
                {
                    // Sync devices start a further 2250 earlier.
                    localTime -= Spread * 3;
                }

                // A lone message without a sync frame is sent unsegmented. Otherwise the messages
                // go as one numbered session, which the sync closes.
                if (count == 1 && !_deviceProperties.RequiresSyncFrame)
                {
                    // A single message without a sync frame is scheduled unsegmented.
                    enetDevice.ScheduleMessage(_enetMsgs[0].ENet2Message, localTime, localTime - Jitter);
                }
                else
                {
                    // With 3 messages plus sync the count is 4. Segments 0 to 2 are sent here, and
                    // FinalizeUpdates sends the sync as segment 3.
                    _lastFrameCount = (ushort)count;
                    if (_deviceProperties.RequiresSyncFrame)
                    {
                        ++_lastFrameCount;
                    }

                    for (var i = 0; i < count; ++i)
                    {
                        enetDevice.ScheduleSegmentedMessage(_enetMsgs[i].ENet2Message, localTime, localTime - Jitter, _sessionNumber, (ushort)i, _lastFrameCount);
                        localTime += Spread;
                    }
                }

                // Release DMX data messages.
                for (var i = 0; i < _enetMsgs.Count; ++i)
                {
                    // Drops the reference taken when each message was created.
                    _enetMsgs[i].ReleaseReference();
                }
            }
            finally
            {
                // The assistant is finalized even if packing or scheduling throws.
                _assistant.FinalizeSendMessage();
            }

            // Returns true once the device was prepared, even when every port was throttled and
            // nothing was queued.
            return true;
        }

        /// <inheritdoc />
        public override void SendRdmRequest(RdmRequest request)
        {
            // Get an instance of this device
            if (_assistant.PrepareSendMessage(out RemoteENet2DeviceLegacy enetDevice, false) == FunctionalInterfacePrepareSendMessageResult.Success)
            {
                // FinalizeSendMessage is called only when preparation succeeded.
                SendRdmMessage(enetDevice, request);
                _assistant.FinalizeSendMessage();
            }
        }

        /// <inheritdoc />
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
        {
            // No-op
        }

        public override void FinalizeUpdates(long outputTime, uint frameId)
        {
            // A sync is sent only for sync devices, and only when ScheduleUpdate accepted this
            // same outputTime.
            if (!_deviceProperties.RequiresSyncFrame || _lastUpdate != outputTime)
            {
                return;
            }

            // Get an instance of this device
            if (_assistant.PrepareSendMessage(out RemoteENet2DeviceLegacy enetDevice, true) != FunctionalInterfacePrepareSendMessageResult.Success)
            {
                return;
            }

            // At most one sync per frameId is sent for the discovery device.
            if (enetDevice.DiscoveryDevice.LastSyncedDmxFrameLegacy != frameId)
            {
                var syncMessage = ENet2MessageCreator.CreateENetDmxSync(frameId);
                // The sync is broadcast at outputTime - SendLatency, after the data segments. The
                // frame is marked synced only if scheduling succeeds while connected.
                if (enetDevice.ScheduleSegmentedMessageIfConnected(syncMessage, outputTime - SendLatency, outputTime - SendLatency - Jitter, _sessionNumber, (ushort)(_lastFrameCount - 1), _lastFrameCount, ENetPort.GlobalBroadcast))
                {
                    enetDevice.DiscoveryDevice.LastSyncedDmxFrameLegacy = frameId;
                }
            }

            // The session advances even when the sync was skipped as already sent for this frame.
            ++_sessionNumber;
            _assistant.FinalizeSendMessage();
        }

        #endregion Implement DmxInterface

        #region Private Methods

        /// <summary>
        ///     Represents a method which is called when an RDM message has been received by the <see cref="LiveENet2InterfaceLegacy"/>.
        /// </summary>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="e">Event arguments relating to the message.</param>
        private void HandleManagedENetDeviceMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            HandleRdmMessage(e.Message);
        }

        /// <summary>
        ///     Processes an ENetDmxRdmResponse and sends a <see cref="Torverex.Devices.Rdm.DumRdmController.RdmDatagram"/> containing the response to listeners.
        /// </summary>
        /// <param name="msg">The message data.</param>
        private void HandleRdmMessage(IENet2Message msg)
        {
            // Only RDM responses are forwarded; any other message type is ignored.
            if (msg is ENetDmxRdmResponse rdmMsg)
            {
                OnRdmDataReceived(new Torverex.Devices.Rdm.DumRdmController.RdmDatagram(rdmMsg.SourcePort, rdmMsg.RdmData, rdmMsg.FrameKey, rdmMsg.FrameLen));
            }
        }

        /// <summary>
        /// Prepares an EPIX DMX frame and adds it to the protocol messages to be scheduled.
        /// </summary>
        /// <param name="enetMsgs">The semi-processed ENet2 Messages to send to the device.</param>
        /// <param name="portIndex">The universe to prepare a message for.</param>
        /// <param name="data">The dmx data to send.</param>
        /// <param name="srcUniverse">The source universe to prepare a message for.</param>
        /// <param name="frameNumber">The frame number associated with this frame.</param>
        private void PrepareEpixFrame(List<IENet2ManagedMessage> enetMsgs, int portIndex, byte[] data, ushort srcUniverse, uint frameNumber)
        {
            var dataLength = (ushort)data.Length;
            // Epix data over 3072 bytes is dropped entirely.
            if (dataLength > 3072)
            {
                return; //ePix Maximum Bytes is 3072
            }
            ushort i = 0;
            while (i < dataLength)
            {
                var remainingLength = (ushort)(dataLength - i);
                // Data is split into chunks of up to 1337 bytes. 3072 bytes give chunks of 1337,
                // 1337 and 398 at offsets 0, 1337 and 2674.
                var length = Math.Min((ushort)1337, remainingLength);
                var enetMessage = ENet2MessageCreator.CreateENetEpixData(data, length, dataLength, i, 0, ENetDmxDataFlags.Standard,
                    srcUniverse, (byte)portIndex, 0, GetFrameType(true), frameNumber);
                enetMessage.AddReference();
                enetMsgs.Add(enetMessage);
                i += length;
            }
        }

        /// <summary>
        /// Gets the frame type to use for this port.
        /// </summary>
        /// <param name="isEpix">True if the port is an EPIX port.</param>
        /// <returns>The frame type to use.</returns>
        private ENetDmxFrametypes GetFrameType(bool isEpix = false)
        {
            if (isEpix)
            {
                return ENetDmxFrametypes.RawEpix;
            }
            if (_deviceProperties.UsesDmxEncryption)
            {
                return ENetDmxFrametypes.Standard;
            }

            return ENetDmxFrametypes.Raw;
        }

        /// <summary>
        ///     Prepares an RDM frame from the <see cref="RdmRequest"/> and sends it to the device.
        /// </summary>
        /// <param name="device">The device to send the request to.</param>
        /// <param name="request">The RDM request.</param>
        private static void SendRdmMessage(RemoteENet2DeviceLegacy device, RdmRequest request)
        {
            // Builds a single-frame RDM message with start code 0xCC, the request's packet id in
            // the key slot and its destination port.
            var enetMessage = ENet2MessageCreator.CreateENetDmxData(request.Data, null,
                request.PacketId, 0x00000000, ENetDmxDataFlags.Standard, ENetDmxFrametypes.Rdm, ENetDmxFrametypes.None,
                0xCC, 0x00, 0x0000, 0x0001, request.DestinationPort, 0x0000, (ushort)request.DataLength,
                0, 0, 1, 0);

            enetMessage.AddReference();
            device.SendMessage(enetMessage.ENet2Message);
            // The reference is released right after the message is handed to the device.
            enetMessage.ReleaseReference();
        }

        #endregion Private Methods

        #endregion METHODS
    }
}
