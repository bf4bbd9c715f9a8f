using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Structs;

using Torverex.Devices.Rdm.DumRdmController;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX
{
    internal sealed class ENet2DmxInterfaceSympl : ENetDmxInterface
    {
        #region Fields

        private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;
        private readonly LiveENet2InterfaceSympl _driver;
        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
        private readonly bool _supportsEpix;
        private readonly ReadOnlyCollection<IBusInterface> _dmxInterfaces;
        private readonly DmxDirection[] _portDirections;
        private readonly int[] _portReceiveLenghts;
        private readonly byte[][] _defaultDmxData;

        private bool _directionConfigChange;

        private bool _captureOfflineImage1;
        private bool _captureOfflineImage2;

        private bool[] _hasOfflineImage1;
        private bool[] _hasOfflineImage2;
        private uint[] _offlineImageHash1;
        private uint[] _offlineImageHash2;
        private byte[][] _offlineImageData1;
        private byte[][] _offlineImageData2;

        private long _lastUpdate;
        private LicenseLevel _lastLicenseLevel;

        #endregion

        #region Construction, Finalization

        public ENet2DmxInterfaceSympl(ISystemDevice device, LiveENet2InterfaceSympl driver, SympholightRdmManager sympholightRdmManager)
            : base(device, driver, sympholightRdmManager)
        {
            if (driver == null)
                throw new ArgumentNullException("driver");

            // Every port starts with 2048 zero bytes. A port with no mapped data sends this
            // buffer, truncated to 512 for DMX. On an Epix port it exceeds 1024, so it is
            // throttled and segmented.
            _defaultDmxData = new byte[NumPorts][];
            for (int i = 0; i < _defaultDmxData.Length; ++i)
                _defaultDmxData[i] = new byte[2 * 1024];

            _assistant = new ENet2FunctionalInterfaceAssistantSympl(driver);
            _driver = driver;

            UniqueId = new RdmUniqueId(0x453A);
            _supportsEpix = driver.HardwareType == SymplHardwareType.DmxEpix
                            || driver.HardwareType == SymplHardwareType.DmxEpixPro;
#if HARDWARE_TYPES_OF_ANOTHER_VERSION
            // Hardware types of another version, which the SymplHardwareType of this version does
            // not have.
            _supportsEpix = driver.HardwareType == SymplHardwareType.Sympl
                            || driver.HardwareType == SymplHardwareType.SymplMiniBlueV1
                            || driver.HardwareType == SymplHardwareType.CranesBill
                            || driver.HardwareType == SymplHardwareType.Wireless
                            || driver.HardwareType == SymplHardwareType.SolidState
                            || driver.HardwareType == SymplHardwareType.SymplSwitchV3
                            || driver.HardwareType == SymplHardwareType.SymplDmx512V3
                            || driver.HardwareType == SymplHardwareType.SymplProNode
                            || driver.HardwareType == SymplHardwareType.SymplProNode1port
                            || driver.HardwareType == SymplHardwareType.SymplProNode4Port
                            || driver.HardwareType == SymplHardwareType.SymplProNode2Port;
#endif

            device.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;
            driver.MessageReceived += HandleManagedENetDeviceMessageReceived;
            driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;
            _assistant.RunlevelChanged += HandleDeviceRunlevelChanged;

            _dmxInterfaces = device.GetInterfaces(DmxMasterBusInterface.Type);
            _portDirections = new DmxDirection[_dmxInterfaces.Count];
            _portReceiveLenghts = new int[_dmxInterfaces.Count];

            // Also sends each port's listen configuration if the unit can already be reached.
            for (int i = 0; i < _dmxInterfaces.Count; ++i)
                InitializeFromBusInterface(_dmxInterfaces[i]);

            // Cached so that received messages can be gated on it. It is refreshed on every
            // license change.
            _lastLicenseLevel = _protectionService.LicenseLevel;
            _protectionService.CurrentLicenseLevelChanged += HandleProtectionServiceCurrentLicenseLevelChanged;
        }

        protected override void OnDispose()
        {
            _assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;
            _protectionService.CurrentLicenseLevelChanged -= HandleProtectionServiceCurrentLicenseLevelChanged;

            var managedENetDevice = LiveInterface as LiveENet2InterfaceSympl;
            if (managedENetDevice != null)
            {
                managedENetDevice.MessageReceived -= HandleManagedENetDeviceMessageReceived;
                managedENetDevice.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
            }

            Device.Model.AttributeChanged -= HandleSystemDeviceAttributeChanged;

            _assistant.Dispose();
        }

        #endregion

        #region Public Methods

        public override RdmUniqueId UniqueId { get; }

        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            if (dmxData == null)
                return;

            // Copies into the existing buffers: extra ports and bytes beyond 2048 are ignored, a
            // shorter array leaves the tail of the old default unchanged, and null entries keep
            // their port's old default.
            for (int i = 0, n = Math.Min(dmxData.Length, _defaultDmxData.Length); i < n; ++i)
                if (dmxData[i] != null)
                    Buffer.BlockCopy(dmxData[i], 0, _defaultDmxData[i], 0, Math.Min(dmxData[i].Length, _defaultDmxData[i].Length));
        }

        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
        {
            int num_ports = NumPorts;

            // A mapping of the wrong length sends nothing and leaves any pending screenshot
            // request pending.
            if (portMapping.Length != num_ports)
                return false;

            RemoteENet2DeviceSympl device;

            // Offline images
            if (_captureOfflineImage1)
            {
                _captureOfflineImage1 = false;

                string[] dmxImages = new string[num_ports];
                int[] hashes = new int[num_ports];

                for (int i = 0; i < num_ports; ++i)
                {
                    byte[] data = null;
                    // portMapping[i] is the index into dmxData for output port i. Out of range
                    // indexes yield no data.
                    int targetPort = portMapping[i];
                    if (targetPort >= 0 && targetPort < dmxData.Length)
                        data = dmxData[targetPort];

                    if (data != null)
                    {
                        dmxImages[i] = Convert.ToBase64String(data);
                        hashes[i] = Crc32.Compute(data);
                    }
                }

                OnDmxOfflineDataPrepared(this, new DmxOfflineDataPreparedEventArgs(0, dmxImages, hashes));
            }

            if (_captureOfflineImage2)
            {
                _captureOfflineImage2 = false;

                string[] dmxImages = new string[num_ports];
                int[] hashes = new int[num_ports];

                for (int i = 0; i < num_ports; ++i)
                {
                    byte[] data = null;
                    int targetPort = portMapping[i];
                    if (targetPort >= 0 && targetPort < dmxData.Length)
                        data = dmxData[targetPort];

                    if (data != null)
                    {
                        dmxImages[i] = Convert.ToBase64String(data);
                        hashes[i] = Crc32.Compute(data);
                    }
                }

                OnDmxOfflineDataPrepared(this, new DmxOfflineDataPreparedEventArgs(1, dmxImages, hashes));
            }

            // Regular updates

            FunctionalInterfacePrepareSendMessageResult result = _assistant.PrepareSendMessage(out device, true);

            var messages = new List<ENetECubeDmxSend>();

            if (result == FunctionalInterfacePrepareSendMessageResult.Ok)
            {
                try
                {
                    const long SendLatency = 500L;
                    const long MinimumSpread = 500L;
                    const long Jitter = 1 * 1000L;
                    const long Spread = Jitter + MinimumSpread;
                    const long MinDmxUpdateInterval = 28571;                  // 35 fps
                    const long MinEngineUpdateInterval = 16666;               // 60 fps
                    const int MaxDatagramSize = 1337;

                    // Prepare dmx update preparation
                    long lastUpdate = _lastUpdate;
                    ENetECubeDmxSend pendingDmxTransmission = null;

                    for (int i = 0; i < num_ports; ++i)
                    {
                        // Ports with a known direction other than Output are skipped. Ports beyond
                        // the bus interface count are treated as outputs.
                        if (_portDirections.Length > i && _portDirections[i] != DmxDirection.Output)
                            continue;

                        byte[] data = null;
                        int targetPort = portMapping[i];
                        if (targetPort >= 0 && targetPort < dmxData.Length)
                            data = dmxData[targetPort];

                        if (data == null)
                            data = _defaultDmxData[i];

                        // Schedule commit and frame sync
                        var sourceUniverse = (ushort)targetPort;
                        bool isEpixPort = _supportsEpix && IsEpixPort(i);
                        int dataLength = data.Length;

                        // && binds tighter than ||, so an Epix port with at most 1024 bytes is
                        // sent on every call. Any other port is sent only when at least 28571
                        // ticks of output time have passed since the last sent frame. lastUpdate
                        // was read before the loop, so setting _lastUpdate below does not throttle
                        // the later ports of this same call.
                        if (isEpixPort && dataLength <= 1024 ||
                            outputTime - lastUpdate >= MinDmxUpdateInterval)
                        {
                            _lastUpdate = outputTime;

                            // Plain DMX frames are truncated to 512 data bytes.
                            if (!isEpixPort && data.Length > 512)
                            {
                                dataLength = 512;
                            }

                            // Number of start bytes in front of the data: 2 for Epix, 1 for DMX.
                            int payloadOffset = isEpixPort ? 2 : 1;

                            var packetHeader = new ENetECubeDmxDataPacket();
                            packetHeader.ECubeDmxDataPacketMagic = 0x78645145;
                            packetHeader.Type = isEpixPort ? ECubeDmxType.Epix : ECubeDmxType.Dmx;
                            packetHeader.PacketId = frameId;
                            packetHeader.SourceUniverse = sourceUniverse;
                            packetHeader.OutputPort = (ushort)i;
                            packetHeader.PacketKey = 0;
                            packetHeader.Flags = 0;

                            // A frame of under 515 octets fits one packet. Two such ports are
                            // paired into one send message as header 1 and header 2. Example: DMX
                            // 512 + 1 = 513 pairs, and Epix 512 + 2 = 514 pairs. Epix 513 + 2 =
                            // 515 goes to the segmented path instead.
                            if (dataLength + payloadOffset < 515)
                            {
                                if (pendingDmxTransmission == null)
                                {
                                    pendingDmxTransmission = ENet2MessageCreator.CreateENetECubeDmxSend();
                                    pendingDmxTransmission.PacketCount = 1;

                                    pendingDmxTransmission.PacketHeader1 = packetHeader;
                                    pendingDmxTransmission.PacketHeader1.PacketLength = (ushort) (dataLength + payloadOffset);
                                    pendingDmxTransmission.PacketHeader1.PacketNumber = 0;
                                    pendingDmxTransmission.PacketHeader1.TotalPacketCount = 1;
                                    pendingDmxTransmission.PacketHeader1.PacketOffset = 0;

                                    pendingDmxTransmission.PacketData1 = data;
                                    // Out of range source indexes send start byte 0.
                                    pendingDmxTransmission.StartByte1 = targetPort >= 0 && targetPort < startBytes.Length ? startBytes[targetPort] : (byte)0;
                                    pendingDmxTransmission.StartByteLength1 = payloadOffset;
                                }
                                else
                                {
                                    pendingDmxTransmission.PacketCount = 2;

                                    pendingDmxTransmission.PacketHeader2 = packetHeader;
                                    pendingDmxTransmission.PacketHeader2.PacketLength = (ushort) (dataLength + payloadOffset);
                                    pendingDmxTransmission.PacketHeader2.PacketNumber = 0;
                                    pendingDmxTransmission.PacketHeader2.TotalPacketCount = 1;
                                    pendingDmxTransmission.PacketHeader2.PacketOffset = 0;

                                    pendingDmxTransmission.PacketData2 = data;
                                    pendingDmxTransmission.StartByte2 = targetPort >= 0 && targetPort < startBytes.Length ? startBytes[targetPort] : (byte)0;
                                    pendingDmxTransmission.StartByteLength2 = payloadOffset;

                                    messages.Add(pendingDmxTransmission);
                                    pendingDmxTransmission = null;
                                }
                            }
                            else
                            {
                                int remainingOctets = dataLength + payloadOffset;
                                byte packetNumber = 0;
                                // Segment count is total octets / 1337, rounded up. Example: an Epix port
                                // with 2048 bytes plus 2 start bytes gives 2050 octets, 2050 /
                                // 1337 rounded up = 2, and segments of 1337 and 713.
                                byte totalPackets = (byte)((remainingOctets + MaxDatagramSize - 1) / MaxDatagramSize);
                                uint packetOffset = 0;

                                while (remainingOctets > 0)
                                {
                                    int segmentLength = Math.Min(remainingOctets, MaxDatagramSize);

                                    var multiPacketTransmission = ENet2MessageCreator.CreateENetECubeDmxSend();
                                    multiPacketTransmission.PacketCount = 1;

                                    multiPacketTransmission.PacketHeader1 = packetHeader;
                                    multiPacketTransmission.PacketHeader1.PacketLength = (ushort)segmentLength;
                                    multiPacketTransmission.PacketHeader1.PacketNumber = packetNumber++;
                                    multiPacketTransmission.PacketHeader1.TotalPacketCount = totalPackets;
                                    multiPacketTransmission.PacketHeader1.PacketOffset = packetOffset;

                                    multiPacketTransmission.PacketData1 = data;
                                    multiPacketTransmission.StartByte1 = targetPort >= 0 && targetPort < startBytes.Length ? startBytes[targetPort] : (byte)0;
                                    multiPacketTransmission.StartByteLength1 = payloadOffset;
                                    // For the first segment this is 0, because payloadOffset still
                                    // equals the start byte count. For later segments
                                    // payloadOffset is 0, so the source index is packetOffset
                                    // minus the start bytes. Example: the second segment of the
                                    // 2050 octet Epix frame starts at packetOffset 1337, which is
                                    // data index 1335.
                                    multiPacketTransmission.SourceOffset1 = (int)packetOffset + payloadOffset - (isEpixPort ? 2 : 1);

                                    packetOffset += (uint)segmentLength;
                                    remainingOctets -= segmentLength;
                                    // Only the first segment carries start bytes. Later segments
                                    // hold pure data, and their PacketOffset counts the start
                                    // bytes of the first.
                                    payloadOffset = 0;

                                    messages.Add(multiPacketTransmission);
                                }
                            }

                        }
                    }

                    // An odd single packet left without a partner is sent alone.
                    if (pendingDmxTransmission != null)
                        messages.Add(pendingDmxTransmission);

                    // Schedule

                    int numMessages = messages.Count;
                    // Each message gets its own window, and both ends move by Spread (1500) per
                    // message, so the messages are staggered. Example with 2 messages: the first
                    // has tstart = outputTime - 3500 and tend = outputTime - 14666. The second has
                    // tstart = outputTime - 2000 and tend = outputTime - 13166.
                    long tstart = outputTime - SendLatency - (Spread * numMessages);
                    long tend = outputTime - MinEngineUpdateInterval + SendLatency + Spread;

                    for (int i = 0; i < numMessages; ++i)
                    {
                        device.ScheduleIfConnected(messages[i], tstart, tend, null);
                        tstart += Spread;
                        tend += Spread;
                    }
                }
                finally
                {
                    // Pairs every successful PrepareSendMessage with FinalizeSendMessage, even
                    // when building or scheduling throws.
                    _assistant.FinalizeSendMessage();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public override void SendRdmRequest(RdmRequest request)
        {
            // RDM requests go to output ports only. Ports beyond the bus interface count are
            // passed through.
            if (_portDirections.Length > request.DestinationPort && _portDirections[request.DestinationPort] != DmxDirection.Output)
                return;

            RemoteENet2DeviceSympl device;

            if (_assistant.PrepareSendMessage(out device, false) == FunctionalInterfacePrepareSendMessageResult.Ok)
            {
                SendRdmMessage(device, request);
                _assistant.FinalizeSendMessage();
            }
        }

        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
        {
            // The attribute's owner has to be the dmx bus interface
            int interfaceIndex = _dmxInterfaces.IndexOf(attribute.Owner as IBusInterface);
            if (interfaceIndex == -1)
                return;

            if (attribute.Descriptor == DmxMasterBusInterface.AttributeDirection)
            {
                _portDirections[interfaceIndex] = ((IAttributeAccessor<DmxDirection>)attribute).Value;
                // The flag stays set when the send below cannot be prepared, so a later attribute
                // change or a license change sends the port configuration again.
                _directionConfigChange = true;
            }
            else if (attribute.Descriptor == DmxMasterBusInterface.AttributeReceiveLength)
            {
                _portReceiveLenghts[interfaceIndex] = ((IAttributeAccessor<int>)attribute).Value;
                _directionConfigChange = true;
            }

            if (_directionConfigChange)
            {
                RemoteENet2DeviceSympl device;

                if (_assistant.PrepareSendMessage(out device, false) == FunctionalInterfacePrepareSendMessageResult.Ok)
                {
                    if (_portDirections[interfaceIndex] == DmxDirection.Input)
                    {
                        // The listener is configured for one more byte than the receive length.
                        // This matches the count passed on for received data in
                        // HandleManagedENetDeviceMessageReceived.
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListenerCfg((ushort)interfaceIndex, (uint)_portReceiveLenghts[interfaceIndex] + 1, 5), null);
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)interfaceIndex, true), null);
                    }
                    else
                    {
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)interfaceIndex, false), null);
                    }

                    _directionConfigChange = false;
                    _assistant.FinalizeSendMessage();
                }
            }
        }

        public override void FinalizeUpdates(long outputTime, uint frameId)
        {
            // The sync is only sent for a frame in which ScheduleUpdate actually sent a port at
            // this outputTime.
            if (_lastUpdate != outputTime)
                return;

            RemoteENet2DeviceSympl device;

            if (_assistant.PrepareSendMessage(out device, true) == FunctionalInterfacePrepareSendMessageResult.Ok)
            {
                var commander = device.DiscoveryDevice;
                // The last synced frame is kept on the shared discovery device, so a frame is
                // synced at most once per unit. It is recorded only when scheduling succeeded, so
                // a failed attempt can be retried for the same frame.
                if (commander.LastSyncedDmxFrameSympl != frameId)
                {
                    const long Jitter = 1 * 1000L;

                    const long SendLatency = 500L;

                    ENetECubeDmxSync packet = ENet2MessageCreator.CreateENetECubeDmxSync(frameId, frameId + 1);
                    if (device.ScheduleIfConnected(
                        packet,
                        outputTime - SendLatency,
                        outputTime - SendLatency - Jitter,
                        ENetPort.GlobalBroadcast))
                    {
                        commander.LastSyncedDmxFrameSympl = frameId;
                    }
                }

                _assistant.FinalizeSendMessage();
            }
        }

        /// <summary>
        /// Only sets a request. The capture happens on the next ScheduleUpdate, and any index other
        /// than 0 or 1 is ignored.
        /// </summary>
        public override void TakeScreenshot(int index)
        {
            switch (index)
            {
                case 0:
                    _captureOfflineImage1 = true;
                    break;
                case 1:
                    _captureOfflineImage2 = true;
                    break;
            }
        }

        #endregion

        #region Private Methods

        private void HandleProtectionServiceCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            _lastLicenseLevel = _protectionService.LicenseLevel;

            // A license change only sends the configuration again when an earlier attempt to send
            // it did not go out, and then it sends it for all ports.
            if (_directionConfigChange)
            {
                RemoteENet2DeviceSympl device;

                if (_assistant.PrepareSendMessage(out device, false) == FunctionalInterfacePrepareSendMessageResult.Ok)
                {
                    for (int i = 0; i < _portDirections.Length; ++i)
                    {
                        if (_portDirections[i] == DmxDirection.Input)
                        {
                            device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListenerCfg((ushort)i, (uint) _portReceiveLenghts[i] + 1, 5), null);
                            device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)i, true), null);
                        }
                        else
                        {
                            device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)i, false), null);
                        }
                    }

                    _assistant.FinalizeSendMessage();
                    _directionConfigChange = false;
                }
            }
        }

        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
        {
            bool offlineImageUpdate;
            // Pro node types signal image changes through device-level hash attributes, other
            // types through the attributes of each bus interface.
            if (SymplProNodeTypes.IsSupportedType(Device.Type))
                offlineImageUpdate = e.Attribute.Owner == Device && (e.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash1 || e.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash2);
            else
                offlineImageUpdate = e.Attribute.Owner.Type == DmxMasterBusInterface.Type && (e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash1 || e.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash2);

            if (offlineImageUpdate)
            {
                InitializeOfflineImages();
                return;
            }
        }
        
        private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            if (e.NewValue)
            {
                // After a connect the unit's state is unknown, so the image state is queried again
                // and every port's direction and listener settings are sent again.
                InitializeOfflineImages();

                for (int i = 0; i < _dmxInterfaces.Count; ++i)
                    InitializeFromBusInterface(_dmxInterfaces[i]);
            }
        }
        private void HandleDeviceRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
        {
            // Entering the Application runlevel is handled like a new connection, and leaving it
            // like a disconnect.
            HandleManagedENetDeviceIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ECubeRunlevel.Application, e.NewValue == ECubeRunlevel.Application));
        }

        private void HandleManagedENetDeviceMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            IENet2Message message = e.Message;

            var rdmResponse = message as ENetECubeRdmResponse;
            if (rdmResponse != null)
                HandleRdmResponse(rdmResponse);

            var pictInfoResponse = message as ENetECubePictInfoResponse;
            if (pictInfoResponse != null)
                HandlePictInfoResponse(pictInfoResponse);

            var dmxReceiveData = message as ENetECubeDmxReceiveData;
            // Received data is only passed on at license level SymplConsole4 or above, for a known
            // port, and when there are more than one byte. The count is capped at the configured
            // receive length + 1.
            if (_lastLicenseLevel >= LicenseLevel.SymplConsole4 && dmxReceiveData?.Data != null && dmxReceiveData.Data.Length > 1 && dmxReceiveData.Port < _portReceiveLenghts.Length)
                OnDmxDataReceived(new DmxDataReceivedEventArgs(dmxReceiveData.Port, dmxReceiveData.Data, Math.Min(_portReceiveLenghts[dmxReceiveData.Port] + 1, dmxReceiveData.Data.Length)));
        }

        private void HandleRdmResponse(ENetECubeRdmResponse rdmResponse)
        {
            OnRdmDataReceived(new RdmDatagram(rdmResponse.OutputPort, rdmResponse.RdmData, rdmResponse.PacketId, rdmResponse.PacketLength));
        }

        private void HandlePictInfoResponse(ENetECubePictInfoResponse pictInfoResponse)
        {
            if (SymplProNodeTypes.IsSupportedType(Device.Type))
                HandlePictInfoResponseSymplPro(pictInfoResponse);
            else
                HandlePictInfoResponseSympl(pictInfoResponse);
        }

        private void HandlePictInfoResponseSymplPro(ENetECubePictInfoResponse pictInfoResponse)
        {
            bool currentHasOfflineImage = false;
            byte[][] currentOfflineImageData = null;
            uint currentHash = 0;

            switch (pictInfoResponse.Index)
            {
                case 0:
                    // Pro nodes store one file per image index for all ports. The reported port
                    // only serves as a bound check here.
                    if (_hasOfflineImage1 != null && _offlineImageHash1 != null && _offlineImageData1 != null && _hasOfflineImage1.Length > pictInfoResponse.Port)
                    {
                        currentOfflineImageData = _offlineImageData1;

                        for (int x = 0; x < _hasOfflineImage1.Length; ++x)
                        {
                            // The image counts as present if any port has it.
                            currentHasOfflineImage |= _hasOfflineImage1[x];
                            // Folds the hashes of all ports in port order into one value, wrapping
                            // on uint overflow. Example with port hashes 5 and 7: 0 * 397 ^ 5 = 5,
                            // then 5 * 397 ^ 7 = 1985 ^ 7 = 1990.
                            currentHash = currentHash * 397U ^ _offlineImageHash1[x];
                        }
                    }
                    break;
                case 1:
                    if (_hasOfflineImage2 != null && _offlineImageHash2 != null && _offlineImageData2 != null && _hasOfflineImage2.Length > pictInfoResponse.Port)
                    {
                        currentOfflineImageData = _offlineImageData2;

                        for (int x = 0; x < _hasOfflineImage2.Length; ++x)
                        {
                            currentHasOfflineImage |= _hasOfflineImage2[x];
                            currentHash = currentHash * 397U ^ _offlineImageHash2[x];
                        }
                    }
                    break;
                default:
                    return;
            }

            // Uploads only when the stored presence disagrees with the unit's state or the hashes
            // differ.
            if (currentHasOfflineImage != (pictInfoResponse.State == ENetECubePictInfoResponseState.Ok) ||
                currentHash != pictInfoResponse.Hash)
            {
                if (currentOfflineImageData != null)
                {
                    using (var fileData = new MemoryStream(currentOfflineImageData.Length * 4096))
                    {
                        var header = new DmxSnapshotFileHeaderSymplPro
                        {
                            Magic = 0x46504648,
                            OutputCount = Convert.ToByte(currentOfflineImageData.Length),
                            Hash = currentHash,
                            Version = 1
                        };
                        var rawData = new byte[Marshal.SizeOf(typeof (DmxSnapshotFileHeaderSymplPro))];
                        // The buffer is pinned so StructureToPtr can write the header bytes
                        // straight into the managed array. The pin is released immediately
                        // afterwards.
                        var rawDataPtr = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                        Marshal.StructureToPtr(header, rawDataPtr.AddrOfPinnedObject(), false);
                        rawDataPtr.Free();
                        fileData.Write(rawData, 0, rawData.Length);

                        for (byte i = 0; i < header.OutputCount; ++i)
                        {
                            // A port without data still gets an entry of length 0, so the file
                            // always holds OutputCount entries in output order.
                            byte[] outputData = currentOfflineImageData[i] ?? new byte[0];

                            bool isEpix = _supportsEpix && IsEpixPort(i);
                            var entryHeader = new DmxSnapshotFileEntryHeaderSymplPro
                            {
                                Magic = 0x46504645,
                                Length = Convert.ToUInt16(outputData.Length),
                                Output = i,
                                Protocol = isEpix ? ECubeDmxType.Epix : ECubeDmxType.Dmx
                            };
                            rawData = new byte[Marshal.SizeOf(typeof(DmxSnapshotFileEntryHeaderSymplPro))];
                            rawDataPtr = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                            Marshal.StructureToPtr(entryHeader, rawDataPtr.AddrOfPinnedObject(), false);
                            rawDataPtr.Free();
                            fileData.Write(rawData, 0, rawData.Length);
                            fileData.Write(outputData, 0, outputData.Length);
                        }

                        _driver.EnqueueFileUpload(
                            null,
                            string.Format("DMX offline image {0}", pictInfoResponse.Index + 1),
                            string.Format(@"c:\snshot{0}.bin", pictInfoResponse.Index + 1),
                            ENetRunlevel.Service,
                            false,
                            fileData.ToArray(),
                            true);
                    }
                }
            }
        }

        private void HandlePictInfoResponseSympl(ENetECubePictInfoResponse pictInfoResponse)
        {
            bool currentHasOfflineImage = false;
            byte[] currentOfflineImageData;
            uint currentHash = 0;

            switch (pictInfoResponse.Index)
            {
                case 0:
                    if (_hasOfflineImage1 != null && _offlineImageHash1 != null && _offlineImageData1 != null && _hasOfflineImage1.Length > pictInfoResponse.Port)
                    {
                        currentHasOfflineImage = _hasOfflineImage1[pictInfoResponse.Port];
                        currentOfflineImageData = _offlineImageData1[pictInfoResponse.Port];
                        currentHash = _offlineImageHash1[pictInfoResponse.Port];
                    }
                    else
                    {
                        // Missing state is treated as no image with hash 0. If the unit still
                        // reports an image or a hash, an entry with protocol None and no data is
                        // uploaded.
                        currentOfflineImageData = new byte[0];
                    }
                    break;
                case 1:
                    if (_hasOfflineImage2 != null && _offlineImageHash2 != null && _offlineImageData2 != null && _hasOfflineImage2.Length > pictInfoResponse.Port)
                    {
                        currentHasOfflineImage = _hasOfflineImage2[pictInfoResponse.Port];
                        currentOfflineImageData = _offlineImageData2[pictInfoResponse.Port];
                        currentHash = _offlineImageHash2[pictInfoResponse.Port];
                    }
                    else
                    {
                        currentOfflineImageData = new byte[0];
                    }
                    break;
                default:
                    return;
            }

            if (currentHasOfflineImage != (pictInfoResponse.State == ENetECubePictInfoResponseState.Ok) ||
                currentHash != pictInfoResponse.Hash)
            {
                // Null when the port has an image flag but no stored data, and then nothing is
                // uploaded.
                if (currentOfflineImageData != null)
                {
                    bool isEpix = _supportsEpix && IsEpixPort(pictInfoResponse.Port);
                    int payloadOffset = isEpix ? 2 : 1;

                    var header = new DmxSnapshotFileEntryHeaderSympl
                    {
                        Magic = 0x46504648,
                        Hash = currentHash,
                        Version = 0,
                        Framerate = 20,
                        Protocol = currentHasOfflineImage ? (isEpix ? ECubeDmxType.Epix : ECubeDmxType.Dmx) : ECubeDmxType.None,
                        RFU = 0,
                        Length = (uint)(currentOfflineImageData.Length + payloadOffset)
                    };

                    // The layout is the header, then payloadOffset zero bytes where the start
                    // bytes go, then the data. Length counts the start bytes too, for example 512
                    // DMX bytes give Length 513.
                    var rawData = new byte[Marshal.SizeOf(typeof (DmxSnapshotFileEntryHeaderSympl)) + payloadOffset + currentOfflineImageData.Length];
                    var rawDataPtr = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                    Marshal.StructureToPtr(header, rawDataPtr.AddrOfPinnedObject(), false);
                    rawDataPtr.Free();
                    // Copies the data to the tail of the buffer, leaving the start byte slots
                    // zero.
                    Buffer.BlockCopy(currentOfflineImageData, 0, rawData, rawData.Length - currentOfflineImageData.Length, currentOfflineImageData.Length);

                    _driver.EnqueueFileUpload(
                        null,
                        string.Format("DMX offline image port {0} image {1}", pictInfoResponse.Port + 1, pictInfoResponse.Index + 1),
                        string.Format(@"c:\pic{0}_{1}.dat", pictInfoResponse.Port + 1, pictInfoResponse.Index + 1),
                        ENetRunlevel.Service,
                        false,
                        rawData,
                        true);
                }
            }
        }

        private void InitializeFromBusInterface(IBusInterface busInterface)
        {
            int interfaceIndex = _dmxInterfaces.IndexOf(busInterface);
            if (interfaceIndex == -1)
                return;

            IAttributeAccessor<DmxDirection> directionAccessor = busInterface.GetAttribute(DmxMasterBusInterface.AttributeDirection);
            if (directionAccessor != null)
            {
                _portDirections[interfaceIndex] = directionAccessor.Value;
                _directionConfigChange = true;
            }

            IAttributeAccessor<int> rcvLenAccessor = busInterface.GetAttribute(DmxMasterBusInterface.AttributeReceiveLength);
            if (rcvLenAccessor != null)
            {
                _portReceiveLenghts[interfaceIndex] = rcvLenAccessor.Value;
                _directionConfigChange = true;
            }

            if (_directionConfigChange)
            {
                RemoteENet2DeviceSympl device;

                if (_assistant.PrepareSendMessage(out device, false) == FunctionalInterfacePrepareSendMessageResult.Ok)
                {
                    if (_portDirections[interfaceIndex] == DmxDirection.Input)
                    {
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListenerCfg((ushort)interfaceIndex, (uint)_portReceiveLenghts[interfaceIndex] + 1, 5), null);
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)interfaceIndex, true), null);
                    }
                    else
                    {
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubeDmxListen((ushort)interfaceIndex, false), null);
                    }

                    _directionConfigChange = false;
                    _assistant.FinalizeSendMessage();
                }
            }
        }

        private static void SendRdmMessage(RemoteENet2DeviceSympl device, RdmRequest request)
        {
            ENetECubeRdmSend message = ENet2MessageCreator.CreateENetECubeRdmSend(request.PacketId, request.DestinationPort, request.Data);
            device.SendIfConnected(message, null);
        }

        /// <summary>
        /// Rebuilds all image state from the bus interface attributes. Ports without the image
        /// attributes keep false, hash 0 and no data.
        /// </summary>
        private void InitializeOfflineImages()
        {
            ReadOnlyCollection<IBusInterface> dmxBusInterfaces = Device.GetInterfaces(DmxMasterBusInterface.Type);

            int numInterfaces = dmxBusInterfaces.Count;
            _hasOfflineImage1 = new bool[numInterfaces];
            _hasOfflineImage2 = new bool[numInterfaces];
            _offlineImageHash1 = new uint[numInterfaces];
            _offlineImageHash2 = new uint[numInterfaces];
            _offlineImageData1 = new byte[numInterfaces][];
            _offlineImageData2 = new byte[numInterfaces][];

            for (int i = 0; i < numInterfaces; ++i)
            {
                IBusInterface busInterface = dmxBusInterfaces[i];

                string offlineImageData1Base64 = null;
                string offlineImageData2Base64 = null;

                if (busInterface.GetAttribute(DmxMasterBusInterface.AttributeHasOfflineImage1) != null)
                {
                    _hasOfflineImage1[i] = busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeHasOfflineImage1);
                    _hasOfflineImage2[i] = busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeHasOfflineImage2);
                    _offlineImageHash1[i] = (uint)busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageHash1);
                    _offlineImageHash2[i] = (uint)busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageHash2);
                    offlineImageData1Base64 = busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageData1);
                    offlineImageData2Base64 = busInterface.GetAttributeValue(DmxMasterBusInterface.AttributeOfflineImageData2);
                }

                if (!string.IsNullOrEmpty(offlineImageData1Base64))
                    _offlineImageData1[i] = Convert.FromBase64String(offlineImageData1Base64);

                if (!string.IsNullOrEmpty(offlineImageData2Base64))
                    _offlineImageData2[i] = Convert.FromBase64String(offlineImageData2Base64);
            }

            RemoteENet2DeviceSympl device;
            if (_assistant.PrepareSendMessage(out device, false) == FunctionalInterfacePrepareSendMessageResult.Ok)
            {
                if (SymplProNodeTypes.IsSupportedType(Device.Type))
                {
                    // Pro nodes are asked once per image index on port 0, and only if some port
                    // has that image.
                    if (_hasOfflineImage1.Any(x => x))
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubePictInfoRequest(0, 0), null);
                    if (_hasOfflineImage2.Any(x => x))
                        device.SendIfConnected(ENet2MessageCreator.CreateENetECubePictInfoRequest(0, 1), null);
                }
                else
                {
                    for (int i = 0; i < numInterfaces; ++i)
                    {
                        // Other types are asked per port and image, only for ports that have the
                        // image attributes.
                        if (dmxBusInterfaces[i].GetAttribute(DmxMasterBusInterface.AttributeHasOfflineImage1) != null)
                        {
                            if (_hasOfflineImage1[i])
                                device.SendIfConnected(ENet2MessageCreator.CreateENetECubePictInfoRequest((ushort)i, 0), null);

                            if (_hasOfflineImage2[i])
                                device.SendIfConnected(ENet2MessageCreator.CreateENetECubePictInfoRequest((ushort)i, 1), null);

                        }
                    }
                }

                _assistant.FinalizeSendMessage();
            }
        }

        #endregion
    }
}
