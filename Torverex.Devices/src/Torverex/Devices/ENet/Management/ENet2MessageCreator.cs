/*
 * Builds ENet protocol message objects through static factory methods. Each method creates a new
 * message, sets its layer identifiers (MessageLayer1 and MessageLayer2, plus MessageLayer3 for the
 * Ecube, file transfer and command-request groups) and copies in the caller's values, then returns
 * the message without sending it. Where a local device is passed, the sender IP and MAC are read
 * from its Port, so that device and its Port must be non-null. The two dimmer configuration
 * methods do not build messages themselves: they hand their arguments to static configuration
 * instances that are created once and shared. Apart from that shared state, the methods keep no
 * state between calls and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Torverex.Devices.ENet.Management;

using Torverex.Devices.ENet.Protocol;

using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.ENet.Management
{
    public static partial class ENet2MessageCreator
    {
        /// <summary>
        /// Created once when the type initializes and reused by every call to
        /// CreateConfigOutputCmdSetConstantMultSignedNumber. Readonly only stops the field from
        /// being reassigned, so any internal state of this instance is shared by all callers,
        /// including concurrent ones.
        /// </summary>
        private static readonly DimConnectionConfiguration _cachedDimConnectionConfiguration = new DimConnectionConfiguration();

        /// <summary>
        /// Shared in the same way as the dim configuration above, but only
        /// CreateConfigOutputCmdSetVarMultSignedInteger uses it. Whatever state it keeps is common
        /// to every caller.
        /// </summary>
        private static readonly AnaloggedgeConnectionConfiguration _cachedAnaloggedgeConnectionConfiguration = new AnaloggedgeConnectionConfiguration();
        #region Devices generic Methods

        /// <summary>
        /// Builds a DeviceInfo WhoIsThere query announcing the local device: name, type, routing
        /// mode and the IP, subnet mask and MAC of its port. The deviceGroup, deviceType and
        /// networkArea parameters go into the flexible filter fields at the end. DeviceGroupSender
        /// is set to All no matter which deviceGroup is passed. With no optional arguments the
        /// message is broadcast, carries no password types, matches all groups and areas with
        /// device type None, and has a response delay of 9.
        /// </summary>
        public static IENet2Message CreateENetDeviceInfoWhoIsThere(
            LocalENet2Device device,
            string name,
            ENetRoutingMode routingMode = ENetRoutingMode.Broadcast,
            ENetPasswordType adminPasswordType = ENetPasswordType.None,
            ENetPasswordType userPasswordType = ENetPasswordType.None,
            ENetDeviceGroup deviceGroup = ENetDeviceGroup.All,
            ENetDeviceType deviceType = ENetDeviceType.None,
            ENetNetworkArea networkArea = ENetNetworkArea.All,
            ushort responseDelayTime = 9)
        {
            ENetDeviceInfoWhoIsThere output = new ENetDeviceInfoWhoIsThere();
            output.MessageLayer1 = MessageLayer1ENet.Deviceinfo;
            output.MessageLayer2 = MessageLayer2DeviceInfo.WhoIsThere;
            output.DeviceName = name;
            output.DeviceTypeSender = device.Type;
            output.DeviceGroupSender = ENetDeviceGroup.All;
            output.RoutingModeSender = routingMode;
            // Each address is wrapped in a new IpAddress or MacAddress built from the port's
            // current value, so the message reflects the port at the time of the call.
            output.AddressIpSender = new IpAddress(device.Port.IpAddress);
            output.IpSubNetMaskSender = new IpAddress(device.Port.SubnetMask);
            output.AddressMacSender = new MacAddress(device.Port.PhysicalAddress);
            // these are all irrelevant in this message
            output.AddressIpConnectedTo = new IpAddress();
            // The connected-to fields are filled with default-constructed address values and the
            // type None, so they are defined but carry no peer.
            output.AddressMacConnectedTo = new MacAddress();
            output.DeviceTypeConnectedTo = ENetDeviceType.None;
            output.DeviceGroupId = 0;
            // security flags
            output.PasswordTypeAdmin = adminPasswordType;
            output.PasswordTypeUser = userPasswordType;
            // irrelevant too
            output.VersionHardware = (VersionNo)device.HardwareVersion;
            output.VersionSoftware = (VersionNo)device.SoftwareVersion;
            // The ENet version is a default VersionNo and is not taken from the device.
            output.ENetVersionNo = new VersionNo();
            // A new zero-filled 64-byte array is made for each message, so no two messages share a
            // reserved buffer.
            output.Reserved = new byte[64];
            // flexible properties
            output.DeviceGroup = (uint)deviceGroup;
            output.DeviceType = deviceType;
            output.NetworkArea = networkArea;
            // delay
            output.ResponseDelayTime = responseDelayTime;
            return output;
        }

        #endregion

        #region DImmer specific Methods

        #region ConfigData

        /// <summary>
        /// Passes every argument on unchanged to the shared dim configuration instance, tagged with
        /// layer Dim and sub-layer ConfigData. The result is whatever that instance returns. By
        /// default both multiplier frequencies are 1, both overlaps are 512, overlapStart is 0,
        /// overlapEnd is 1, and rate, rateHighRes and durationType are Rate0ms, None and None.
        /// </summary>
        internal static ENetMessageDimConfigData CreateConfigOutputCmdSetConstantMultSignedNumber(byte[] rise, byte[] fall, uint target, uint tolerance, DimmerRampRate rate = DimmerRampRate.Rate0ms, DimmerDurationType rateHighRes = DimmerDurationType.None, DimmerDurationType durationType = DimmerDurationType.None, byte level = 0, byte id = 0, ushort firstMultDuration = 0, ushort firstMultFreq = 1, ushort secondMultDuration = 0, ushort secondMultFreq = 1, ushort overlap = 512, ushort overlapHighRes = 512, byte overlapStart = 0, byte overlapEnd = 1, uint syncReference = 0)
        {
            return _cachedDimConnectionConfiguration.CreateOutputCmdSetConstantMultSignedNumber(MessageLayer1ENet.Dim, MessageLayer2Dim.ConfigData, rise, fall, target, tolerance, rate, rateHighRes, durationType, level, id, firstMultDuration, firstMultFreq, secondMultDuration, secondMultFreq, overlap, overlapHighRes, overlapStart, overlapEnd, syncReference);
        }

        /// <summary>
        /// Passes its arguments on to the shared analog configuration instance. It uses the same
        /// top layer (Dim) as the method above, but sub-layer AnalogConfigData, and returns the
        /// same message type. Unlike the constant variant, durationType defaults to Infinite here,
        /// and firstMultFreq defaults to 0.
        /// </summary>
        internal static ENetMessageDimConfigData CreateConfigOutputCmdSetVarMultSignedInteger(byte[] levels, ushort target, ushort tolerance, ushort firstMultDuration = 0, uint duration = 0, DimmerRampRate rate = DimmerRampRate.Rate0ms, ushort firstMultFreq = 0, byte level = 0, byte id = 0, DimmerDurationType durationType = DimmerDurationType.Infinite, uint syncReference = 0)
        {
            return _cachedAnaloggedgeConnectionConfiguration.CreateOutputCmdSetVarMultSignedInteger(MessageLayer1ENet.Dim, MessageLayer2Dim.AnalogConfigData, levels, target, tolerance, firstMultDuration, duration, rate, firstMultFreq, level, id, durationType, syncReference);
        }

        #endregion

        #region LightData Output

        /// <summary>
        /// Builds a light output status message that holds only a sync reference. Its top layer is
        /// Dmx while its sub-layer comes from the dimmer enum (LightData), so the two layer values
        /// come from different protocol groups.
        /// </summary>
        internal static IENet2Message CreateLightOutputDeviceStatus(uint syncReference = 0)
        {
            ENetMessageDimLightOutputDeviceStatus message = new ENetMessageDimLightOutputDeviceStatus();
            message.MessageLayer1 = MessageLayer1ENet.Dmx;
            message.MessageLayer2 = MessageLayer2Dim.LightData;
            message.SyncReference = syncReference;
            return message;
        }

        #endregion

        #endregion

        #region Non Ephyr Methods

        #region Connection Initiation

        /// <summary>
        /// Builds a connection Select message that carries only the sender's IP and MAC. It names
        /// no device type and no target.
        /// </summary>
        public static IENet2Message CreateENetConnectionSelect(ILocalENet2Device device)
        {
            return new ENetConnectionSelect()
            {
                MessageLayer1 = MessageLayer1ENet.Connection,
                MessageLayer2 = MessageLayer2Connection.Select,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress)
            };
        }

        /// <summary>
        /// Builds the Connect message. It differs from Select, Disconnect and Refresh only in that
        /// it also carries the local device's Type.
        /// </summary>
        internal static IENet2Message CreateENetConnectionLocalDevice(ILocalENet2Device device)
        {
            return new ENetMessageConnectionLocalDevice()
            {
                MessageLayer1 = MessageLayer1ENet.Connection,
                MessageLayer2 = MessageLayer2Connection.Connect,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceType = device.Type
            };
        }

        /// <summary>
        /// Builds the Disconnect message. It holds the same sender address fields as Select and
        /// Refresh and differs from them only in sub-layer and message type.
        /// </summary>
        internal static IENet2Message CreateENetConnectionLocalDeviceDisconnect(ILocalENet2Device device)
        {
            return new ENetMessageConnectionLocalDeviceDisconnect()
            {
                MessageLayer1 = MessageLayer1ENet.Connection,
                MessageLayer2 = MessageLayer2Connection.Disconnect,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress)
            };
        }

        /// <summary>
        /// Builds the Refresh message. It is identified only by the sender IP and MAC taken from
        /// the device's port.
        /// </summary>
        internal static IENet2Message CreateENetConnectionRefresh(ILocalENet2Device device)
        {
            return new ENetMessageConnectionLocalDeviceRefresh()
            {
                MessageLayer1 = MessageLayer1ENet.Connection,
                MessageLayer2 = MessageLayer2Connection.Refresh,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress)
            };
        }

        #region Password Management

        /// <summary>
        /// Builds a Challenge message whose response field is always 512 bytes. Shorter input is
        /// padded with zeros, input of exactly 512 bytes is used as is, and longer input makes the
        /// method return null, so callers must check the result. A null data argument throws at the
        /// first Length check.
        /// </summary>
        internal static IENet2Message CreateENetConnectionLocalDeviceChallenge(ILocalENet2Device device, byte[] data, ENetChallengeType passwordType = ENetChallengeType.None)
        {
            // if the array is not pre-filled to fit the message, do so
            if (512 > data.Length)
            {
                // For a short input, say 16 bytes, a new 512-byte array is allocated. Bytes 0 to
                // 15 are copied from data and bytes 16 to 511 stay zero.
                byte[] copiedData = new byte[512];
                data.CopyTo(copiedData, 0);
                data = copiedData;
            }
            // construct the right message based on data array contents
            if (512 == data.Length)
            {
                // The length test is repeated after the padding step so that one branch handles
                // both padded and exact-size input. Input longer than 512 skips both branches.
                ENetMessageConnectionLocalDeviceChallenge message = new ENetMessageConnectionLocalDeviceChallenge();
                message.MessageLayer1 = MessageLayer1ENet.Connection;
                message.MessageLayer2 = MessageLayer2Connection.Challenge;
                // set the sender address and physical port
                message.AddressIpSender = new IpAddress(device.Port.IpAddress);
                message.AddressMacSender = new MacAddress(device.Port.PhysicalAddress);
                // store the challenge response
                message.ChallengeResponse = data;
                message.PasswordType = passwordType;
                // done
                return message;
            }
            // Reached only when data was longer than 512 bytes. The message is never built and the
            // caller receives null instead.
            return null;
        }

        #endregion

        /// <summary>
        /// Builds a Blink message: the sender fields come from the local device's port, and the
        /// target IP and MAC come from the remote device. Duration has no default, while the two
        /// pulse phases default to 100 (high) and 500 (low). All three values are stored exactly as
        /// given.
        /// </summary>
        public static IENet2Message CreateENetConnectionBlink(ILocalENet2Device device, IRemoteENetDevice remoteDevice, ushort duration, ushort pulseHigh = 100, ushort pulseLow = 500)
        {
            ENetMessageConnectionLocalDeviceBlink message = new ENetMessageConnectionLocalDeviceBlink();
            message.MessageLayer1 = MessageLayer1ENet.Connection;
            message.MessageLayer2 = MessageLayer2Connection.Blink;
            // set the sender address and physical port
            message.AddressIpSender = new IpAddress(device.Port.IpAddress);
            message.AddressMacSender = new MacAddress(device.Port.PhysicalAddress);
            // These are the target's addresses, kept apart from the sender fields above. The
            // remote device must be non-null, or reading its IpAddress throws.
            message.IpAddress = new IpAddress(remoteDevice.IpAddress);
            message.Mac = new MacAddress(remoteDevice.Mac);
            // blink properties
            message.Duration = duration;
            message.PulseHigh = pulseHigh;
            message.PulseLow = pulseLow;
            // done
            return message;
        }

        #endregion

        #region ECube Header

        #region Connection Management

        /// <summary>
        /// Builds an Ecube connection Request using three layer levels (Ecube, Connection,
        /// Request). Alongside the sender addresses it carries the requesting source, the service
        /// ID, the hardware unique ID, the capability set and the device type, all exactly as the
        /// caller passes them.
        /// </summary>
        internal static ENetMessageECubeConnectionRequest CreateENetMessageECubeConnectionRequest(ILocalENet2Device device, ECubeConnectionSource source, uint deviceServiceId, uint hardwareUniqueId, ECubeCapabilities capabilities, ENetDeviceType deviceType)
        {
            ENetMessageECubeConnectionRequest message = new ENetMessageECubeConnectionRequest();
            message.MessageLayer1 = MessageLayer1ENet.Ecube;
            message.MessageLayer2 = MessageLayer2ECube.Connection;
            message.MessageLayer3 = MessageLayer3ECubeConnect.Request;
            // set the sender address and physical port
            message.AddressIpSender = new IpAddress(device.Port.IpAddress);
            message.AddressMacSender = new MacAddress(device.Port.PhysicalAddress);
            // request parameters
            message.Source = source;
            message.DeviceServiceId = deviceServiceId;
            message.Capabilities = capabilities;
            message.HardwareUniqueId = hardwareUniqueId;
            message.DeviceType = deviceType;
            // done
            return message;
        }

        /// <summary>
        /// Builds the Ecube Establish message. The remote device's RemoteDeviceId goes into the
        /// DeviceIdSender field, and the heartbeat period defaults to 30000. The remote device must
        /// be non-null.
        /// </summary>
        internal static ENetMessageECubeConnectionEstablish CreateENetConnectionECubeEstablish(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice, uint heartbeatPeriod = 30000, ECubeCapabilities capabilities = ECubeCapabilities.Dmx)
        {
            return new ENetMessageECubeConnectionEstablish()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Establish,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId,
                HeartbeatPeriod = heartbeatPeriod
            };
        }

        /// <summary>
        /// Builds the Ecube Disconnect message. It has the same shape as Establish but no
        /// heartbeat: sender addresses plus the remote device's ID in DeviceIdSender.
        /// </summary>
        internal static ENetMessageECubeConnectionDisconnect CreateENetConnectionECubeDisconnect(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice)
        {
            return new ENetMessageECubeConnectionDisconnect
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Disconnect,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId
            };
        }

        /// <summary>
        /// Builds the Ecube Subscribe request. It carries the sender addresses and the remote
        /// device's ID in DeviceIdSender, and nothing else.
        /// </summary>
        internal static ENetConnectionRequestSubscribe CreateENetConnectionECubeRequestSubscribe(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice)
        {
            return new ENetConnectionRequestSubscribe
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Subscribe,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId
            };
        }

        /// <summary>
        /// Builds the Ecube subscription Refresh message. Its fields match Subscribe, and only the
        /// third layer and the message type differ.
        /// </summary>
        internal static ENetConnectionRequestSubscribeRefresh CreateENetConnectionECubeRequestSubscribeRefresh(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice)
        {
            return new ENetConnectionRequestSubscribeRefresh
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Refresh,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId
            };
        }

        /// <summary>
        /// Builds the Ecube Show message. Besides the remote device's ID, it copies the remote
        /// device's HardwareUniqueId and stores the caller's duration as given.
        /// </summary>
        internal static ENetConnectionDeviceShow CreateENetConnectionECubeDeviceShow(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice, uint duration)
        {
            return new ENetConnectionDeviceShow
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Show,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId,
                HardwareUniqueId = remoteDevice.HardwareUniqueId,
                Duration = duration
            };
        }

        /// <summary>
        /// Builds the Ecube Signal message for the remote device. Color, duration, brightness and
        /// pulse are copied exactly as passed. Color, brightness and pulse are ushort values, while
        /// duration is a uint.
        /// </summary>
        internal static ENetConnectionSignalColorBrightness CreateENetConnectionSignalColorBrightness(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice,
            ushort color, uint duration, ushort brightness, ushort pulse)
        {
            return new ENetConnectionSignalColorBrightness
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Connection,
                MessageLayer3 = MessageLayer3ECubeConnect.Signal,
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId,
                Color = color,
                Duration = duration,
                Brightness = brightness,
                Pulse = pulse,
            };
        }
        #endregion

        #region DMX
        /// <summary>
        /// Builds the DMX Enable message. It sets only the three layer values and carries no sender
        /// address or payload.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolEnable CreateENetDmxProtocolEnable()
        {
            return new ENetMessageEcubeDmxProtocolEnable()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.Enable
            };
        }

        /// <summary>
        /// Builds the DMX Disable message. The two reserved values are stored exactly as the caller
        /// passes them.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolDisable CreateENetDmxProtocolDisable(uint reserved1, uint reserved2)
        {
            return new ENetMessageEcubeDmxProtocolDisable()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.Disable,
                Reserved1 = reserved1,
                Reserved2 = reserved2
            };
        }

        /// <summary>
        /// Builds the DMX Write message starting at startChannel. When the caller leaves them out,
        /// levelCount defaults to 513 and reserved defaults to 5, and both are stored as given.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolWrite CreateENetDmxProtocolWrite(ushort startChannel, uint levelCount = 513, uint reserved = 5)
        {
            return new ENetMessageEcubeDmxProtocolWrite()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.Write,
                StartChannel = startChannel,
                LevelCount = levelCount,
                Reserved = reserved
            };
        }

        /// <summary>
        /// Builds the DMX Refresh message. The remainOn flag is stored as a byte, 1 for true and 0
        /// for false, in RemainLevelsPresent.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolRefresh CreateENetDmxProtocolRefresh(ushort reserved0, bool remainOn)
        {
            return new ENetMessageEcubeDmxProtocolRefresh()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.Refresh,
                Reserved = reserved0,
                RemainLevelsPresent = (byte)(remainOn ? 0x01 : 0x00)
            };
        }

        /// <summary>
        /// Builds a DMX Send message with the given levels and a fixed Start byte of 0xCC.
        /// MessageLength is one more than the number of levels: 512 levels give 513. In the default
        /// unchecked context the ushort cast wraps for more than 65534 levels, and a null levels
        /// array throws.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolSend CreateENetDmxProtocolSend(uint deviceOutputChannel, ushort reserved0, byte[] levels)
        {
            return new ENetMessageEcubeDmxProtocolSend()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.Send,
                DeviceOutputChannel = deviceOutputChannel,
                MessageLength = (ushort)(levels.Length + 1),
                ReservedDestination = reserved0,
                Start = 0xCC,
                Levels = levels
            };
        }

        /// <summary>
        /// Builds the DMX SendRaw message. It holds only the output channel and the reserved
        /// destination, and no levels. Here the channel is a ushort, while the Send variant takes a
        /// uint.
        /// </summary>
        internal static ENetMessageEcubeDmxProtocolSendRaw CreateENetDmxProtocolSendRaw(ushort deviceOutputChannel, ushort reserved0)
        {
            return new ENetMessageEcubeDmxProtocolSendRaw()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dmx,
                MessageLayer3 = MessageLayer3ECubeDmx.SendRaw,
                DeviceOutputChannel = deviceOutputChannel,
                ReservedDestination = reserved0
            };
        }
        #endregion
        #endregion

        #region Stream

        #region Request Messages
        /// <summary>
        /// Builds a stream device path request. The path's bytes are followed by one zero
        /// terminator, the format is fixed to NonPersistentShowFormat, and the source fields are
        /// set to Unknown with address 0. Encoding.Default depends on the runtime (UTF-8 on .NET
        /// Core and later), so the byte count can differ between platforms. A null path throws in
        /// GetBytes.
        /// </summary>
        internal static IENet2Message CreateENetStreamDevicePathRequest(uint deviceServiceId, EStreamIntent streamIntent, uint deviceServiceTag, string devicePath)
        {
            byte[] content = Encoding.Default.GetBytes(devicePath);
            // Array.Resize grows the array by one zero-filled slot, and the next line writes the
            // terminator there explicitly. For "ab" in UTF-8 the content becomes 3 bytes: 'a',
            // 'b', 0.
            Array.Resize(ref content, content.Length + 1);
            content[content.Length - 1] = 0;
            return new ENetMessageStreamDevicePathRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Stream,
                MessageLayer2 = MessageLayer2EStream.DevicePathRequest,
                Source = EStreamSource.Unknown,
                SourceType = EStreamSourceType.Unknown,
                SourceAddress = 0,
                DeviceServiceId = deviceServiceId,
                StreamIntent = streamIntent,
                DeviceServiceTag = deviceServiceTag,
                Format = EStreamFormat.NonPersistentShowFormat,
                Content = content
            };
        }

        /// <summary>
        /// Builds the request that ends a stream device path. It names only the device service ID,
        /// with the same Unknown source fields as the path request.
        /// </summary>
        internal static IENet2Message CreateENetStreamDevicePathRequestDestroy(uint deviceServiceId)
        {
            return new ENetMessageStreamDevicePathRequestDestroy()
            {
                MessageLayer1 = MessageLayer1ENet.Stream,
                MessageLayer2 = MessageLayer2EStream.DevicePathRequestDestroy,
                Source = EStreamSource.Unknown,
                SourceType = EStreamSourceType.Unknown,
                SourceAddress = 0,
                DeviceServiceId = deviceServiceId
            };
        }

        /// <summary>
        /// Builds a stream service-ahead request. It carries the service ID, the service tag and a
        /// ushort channel length, with the source set to Unknown and address 0.
        /// </summary>
        internal static IENet2Message CreateENetStreamServiceAheadRequest(uint deviceServiceId, uint deviceServiceTag, ushort serviceChannelLength)
        {
            return new ENetMessageStreamServiceAheadRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Stream,
                MessageLayer2 = MessageLayer2EStream.ServiceAheadRequest,
                Source = EStreamSource.Unknown,
                SourceType = EStreamSourceType.Unknown,
                SourceAddress = 0,
                DeviceServiceId = deviceServiceId,
                DeviceServiceTag = deviceServiceTag,
                ServiceChannelLength = serviceChannelLength
            };
        }

        #endregion

        #region Response Messages

        /// <summary>
        /// Builds the writable response for a stream. It holds the service ID, the channel length
        /// and the device handle bytes, and the handle array is stored as passed.
        /// </summary>
        internal static IENet2Message CreateENetStreamWritableResponse(uint deviceServiceId, ushort serviceChannelLength, byte[] deviceHandle)
        {
            return new ENetMessageStreamWritableResponse()
            {
                MessageLayer1 = MessageLayer1ENet.Stream,
                MessageLayer2 = MessageLayer2EStream.WritableResponse,
                Source = EStreamSource.Unknown,
                SourceType = EStreamSourceType.Unknown,
                SourceAddress = 0,
                DeviceServiceId = deviceServiceId,
                ServiceChannelLength = serviceChannelLength,
                DeviceHandle = deviceHandle
            };
        }
        #endregion
        #endregion

        #region File Transfer Methods

        /// <summary>
        /// Builds a file transfer request. The file name is encoded with Encoding.Default into a
        /// buffer of exactly 128 bytes that always ends in a zero terminator. The third layer is
        /// Request under the Ecube file transfer group, and the source is Unknown with service 0.
        /// </summary>
        internal static ENetMessageFileTransferRequest CreateENetFileTransferRequest(uint deviceServiceIdFileTransfer, EFileTransferType type, uint timeStamp, string fileName)
        {
            byte[] name = Encoding.Default.GetBytes(fileName);
            int nameLength = name.Length;
            // Resize pads shorter names with zeros and cuts longer ones to 128 bytes. A 7-byte
            // name such as "log.txt" keeps bytes 0 to 6 and zero-fills the rest. A 200-byte name
            // loses bytes 128 to 199.
            Array.Resize(ref name, 128);
            // Writes the terminator at the name's length, but no later than index 127. For a
            // 7-byte name it lands on byte 7. For a name of 128 bytes or more, byte 127 is
            // overwritten, leaving 127 bytes of name. Truncation can split a multi-byte character.
            name[Math.Min(nameLength, name.Length - 1)] = 0;
            return new ENetMessageFileTransferRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Filetransfer,
                MessageLayer3 = MessageLayer3EFileTransfer.Request,
                Source = EFileTransferSource.Unknown,
                SourceService = 0,
                DeviceServiceId = deviceServiceIdFileTransfer,
                Type = type,
                TimestampFromDevice = timeStamp,
                FileName = name
            };
        }

        /// <summary>
        /// Builds the message that cancels a file transfer request. It carries only the file
        /// transfer service ID and the Unknown source fields.
        /// </summary>
        internal static ENetMessageFileTransferRequestCancel CreateENetFileTransferRequestCancel(uint deviceServiceIdFileTransfer)
        {
            return new ENetMessageFileTransferRequestCancel()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Filetransfer,
                MessageLayer3 = MessageLayer3EFileTransfer.RequestCancel,
                Source = EFileTransferSource.Unknown,
                SourceService = 0,
                DeviceServiceId = deviceServiceIdFileTransfer
            };
        }

        /// <summary>
        /// Builds a file transfer data message. dataLength and data are stored separately and
        /// exactly as given, and nothing here compares dataLength with data.Length, so the caller
        /// sets both.
        /// </summary>
        internal static ENetMessageFileTransferData CreateENetFileTransferData(uint deviceServiceIdFileTransfer, ushort dataLength, byte[] data)
        {
            return new ENetMessageFileTransferData()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Filetransfer,
                MessageLayer3 = MessageLayer3EFileTransfer.Data,
                Source = EFileTransferSource.Unknown,
                SourceService = 0,
                DeviceServiceId = deviceServiceIdFileTransfer,
                Length = dataLength,
                Data = data
            };
        }

        /// <summary>
        /// Builds the file transfer Cancel message. The status and reserved values are passed
        /// through unchanged.
        /// </summary>
        internal static ENetMessageFileTransferCancel CreateENetFileTransferCancel(uint deviceServiceIdFileTransfer, uint status, uint reserved)
        {
            return new ENetMessageFileTransferCancel()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Filetransfer,
                MessageLayer3 = MessageLayer3EFileTransfer.Cancel,
                Source = EFileTransferSource.Unknown,
                SourceService = 0,
                DeviceServiceId = deviceServiceIdFileTransfer,
                Status = status,
                Reserved = reserved
            };
        }
        #endregion

        #region Command Mode Methods

        /// <summary>
        /// Builds a command-mode request. Unlike the other command messages here, its top layer is
        /// Command rather than Ecube, and its third layer is the caller's commandId. The command
        /// data array is stored exactly as passed.
        /// </summary>
        internal static IENet2Message CreateENetCommandModeRequest(ByteStringCommand commandId, byte[] commandData)
        {
            return new ENetMessageCommandModeRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Command,
                MessageLayer2 = MessageLayer2Command.Request,
                MessageLayer3 = commandId,
                CommandData = commandData
            };
        }

        /// <summary>
        /// Builds the Ecube command Reset message, which has only the three layer values and no
        /// payload.
        /// </summary>
        internal static ENetMessageCommandModeReset CreateENetMessageCommandModeReset()
        {
            return new ENetMessageCommandModeReset()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Command,
                MessageLayer3 = MessageLayer3ECubeCommand.Reset
            };
        }

        /// <summary>
        /// Builds the Ecube factory reset command. Like Reset, it carries no payload beyond the
        /// layer values.
        /// </summary>
        internal static ENetMessageCommandModeFactoryReset CreateENetCommandModeFactoryReset()
        {
            return new ENetMessageCommandModeFactoryReset()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Command,
                MessageLayer3 = MessageLayer3ECubeCommand.Factoryreset
            };
        }

        /// <summary>
        /// Builds the Ecube command with third layer Dfu. Like the other reset commands, it has no
        /// payload.
        /// </summary>
        internal static ENetMessageCommandModeDfuReset CreateENetCommandModeDfuReset()
        {
            return new ENetMessageCommandModeDfuReset()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Command,
                MessageLayer3 = MessageLayer3ECubeCommand.Dfu
            };
        }

        #endregion
        #region Analog IO
        /// <summary>
        /// Builds the analog output Write message. All output values travel in the single uint
        /// argument, stored as given.
        /// </summary>
        internal static ENetMessageAnalogOutputWrite CreateENetAnalogOutputWrite(uint values)
        {
            return new ENetMessageAnalogOutputWrite
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Analogio,
                MessageLayer3 = MessageLayer3EAnalogIo.Write,
                Values = values
            };
        }

        #endregion Analog IO

        #region Digital IO
        /// <summary>
        /// Builds the digital input Read message. The mask and the poll time are stored exactly as
        /// passed.
        /// </summary>
        internal static ENetMessageDigitalInputRead CreateENetDigitalInputRead(uint mask, uint pollTime)
        {
            return new ENetMessageDigitalInputRead
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Digitalio,
                MessageLayer3 = MessageLayer3EDigitalIo.Read,
                PollTime = pollTime,
                Mask = mask
            };
        }

        /// <summary>
        /// Builds the digital input masked-update message. It carries three uint values (values,
        /// mask and changed) exactly as passed.
        /// </summary>
        internal static ENetMessageDigitalInputValueMaskedUpdated CreateENetDigitalInputValueMaskedUpdated(uint values, uint mask, uint changed)
        {
            return new ENetMessageDigitalInputValueMaskedUpdated
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Digitalio,
                MessageLayer3 = MessageLayer3EDigitalIo.ValueMaskedUpdated,
                Values = values,
                Mask = mask,
                Changed = changed
            };
        }

        #endregion

        #region Serial Transfer
        /// <summary>
        /// Builds the serial port configuration message for port number no. The baud rate, data
        /// bits, parity and stop bits are copied directly, and none of them is checked here.
        /// </summary>
        internal static ENetMessageSerialTransferConfigure CreateENetSerialTransferConfigure(byte no, uint baudrate, byte dataBits, SerialParity parity, byte stopBits)
        {
            return new ENetMessageSerialTransferConfigure()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Serial,
                MessageLayer3 = MessageLayer3ESerial.Configure,
                SerialNo = no,
                Baudrate = baudrate,
                DataBits = dataBits,
                StopBits = stopBits,
                Parity = parity
            };
        }

        /// <summary>
        /// Builds a serial send message. Length is taken from the array, so 10 bytes give Length
        /// 10. In the default unchecked context the ushort cast wraps for arrays longer than 65535
        /// bytes, and a null array throws.
        /// </summary>
        internal static ENetMessageSerialTransferSend CreateENetSerialTransferSend(byte no, byte[] data)
        {
            return new ENetMessageSerialTransferSend()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Serial,
                MessageLayer3 = MessageLayer3ESerial.Send,
                SerialNo = no,
                Length = (ushort)data.Length,
                Data = data
            };
        }

        /// <summary>
        /// Builds a serial request. debugTime is stored as DebugInfoMaximumRefreshInterval and
        /// maxLen as SendLengthTrigger, both unchanged.
        /// </summary>
        internal static ENetMessageSerialTransferRequest CreateENetSerialTransferRequest(byte no, ENetSerialMode mode, uint debugTime, uint maxLen)
        {
            return new ENetMessageSerialTransferRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Serial,
                MessageLayer3 = MessageLayer3ESerial.Request,
                SerialNo = no,
                Mode = mode,
                DebugInfoMaximumRefreshInterval = debugTime,
                SendLengthTrigger = maxLen
            };
        }
        #endregion

        #region E-BUS
        /// <summary>
        /// Builds the E-BUS Request message, which has only the three layer values.
        /// </summary>
        internal static ENetMessageEbusRequest CreateENetEbusRequest()
        {
            return new ENetMessageEbusRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Ebus,
                MessageLayer3 = MessageLayer3EEbus.Request
            };
        }

        /// <summary>
        /// Builds an E-BUS Control message. Count is the number of values cast to a byte: 3 values
        /// give 3, but in the default unchecked context 256 values give 0 while Values still holds
        /// all 256. A null array throws.
        /// </summary>
        internal static ENetMessageEbusControl CreateENetEbusControl(EbusValue[] values)
        {
            return new ENetMessageEbusControl()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Ebus,
                MessageLayer3 = MessageLayer3EEbus.Control,
                Count = (byte)values.Length,
                Values = values
            };
        }
        #endregion

        #region Event messages

        /// <summary>
        /// Builds an Events message that carries the given event array as passed, with no count
        /// field set here.
        /// </summary>
        internal static IENet2Message CreateENetEventEvents(ENetEvent[] events)
        {
            return new ENetMessageEventEvents()
            {
                MessageLayer1 = MessageLayer1ENet.Event,
                MessageLayer2 = MessageLayer2Event.Events,
                Events = events
            };
        }

        /// <summary>
        /// Builds an event subscription request. It carries the subscription ID, the connection ID
        /// and the minimum delay between events, each stored as given.
        /// </summary>
        internal static IENet2Message CreateENetEventSubscribeRequest(ENetSubscriptionId subscriptionID, ushort minEventDelay, uint connectionID)
        {
            return new ENetMessageEventSubscribeRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Event,
                MessageLayer2 = MessageLayer2Event.SubscribeRequest,
                SubscriptionID = subscriptionID,
                ConnectionID = connectionID,
                MinEventDelay = minEventDelay
            };
        }

        #endregion
        #region DALI
        /// <summary>
        /// Builds a DALI command message for the given device address and selector. isTransmitting
        /// becomes the byte 1 or 0. The argument byte count args is stored apart from
        /// additionalBytes, and nothing here relates the two.
        /// </summary>
        internal static ENetMessageDALICommandSendData CreateENetMessageDALICommandSendData(byte address, ENetMessageDALI.Selector selector, uint value, byte args, bool isTransmitting, byte[] additionalBytes)
        {
            return new ENetMessageDALICommandSendData()
            {
                MessageLayer1 = MessageLayer1ENet.Ecube,
                MessageLayer2 = MessageLayer2ECube.Dali,
                MessageLayer3 = MessageLayer3EDali.Command,
                DeviceAddress = address,
                ControlSelector = selector,
                Value = value,
                IsTransmitting = (byte)(isTransmitting ? 0x01 : 0x0),
                NumberOfArgumentBytes = args,
                AdditionalByteFields = additionalBytes
            };
        }
        #endregion
        #endregion
        #region Messages to Sympholight

        /// <summary>
        /// Builds a Sympholight challenge request that holds only the sender and target instance
        /// GUIDs. Every Sympholight message below uses this same sender and target pair.
        /// </summary>
        public static ENetSympholightChallengeRequest CreateENetSympholightChallengeRequest(Guid senderId, Guid targetId)
        {
            return new ENetSympholightChallengeRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ChallengeRequest,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the challenge response. It adds the challenge GUID to the sender and target IDs.
        /// </summary>
        public static ENetSympholightChallengeResponse CreateENetSympholightChallengeResponse(Guid senderId, Guid targetId, Guid challenge)
        {
            return new ENetSympholightChallengeResponse()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ChallengeResponse,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                Challenge = challenge
            };
        }

        /// <summary>
        /// Builds a license share request. The license level, DMX credits and automation credits
        /// are all signed ints stored without checks, so zero and negative values pass through
        /// unchanged.
        /// </summary>
        public static ENetSympholightShareLicenseRequestWithCredits CreateENet2ShareLicenseRequest(Guid senderId, Guid targetId, int licenseLevel, int dmxCredits, int automationCredits)
        {
            return new ENetSympholightShareLicenseRequestWithCredits()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ShareLicenseRequest,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                LicenseLevel = licenseLevel,
                DmxCredits = dmxCredits,
                AutomationCredits = automationCredits
            };
        }

        /// <summary>
        /// Builds a license share refresh. Its fields match the share request, and only the
        /// sub-layer and the message type differ.
        /// </summary>
        public static ENetSympholightShareLicenseRefreshWithCredits CreateENet2ShareLicenseRefresh(Guid senderId, Guid targetId, int licenseLevel, int dmxCredits, int automationCredits)
        {
            return new ENetSympholightShareLicenseRefreshWithCredits()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ShareLicenseRefresh,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                LicenseLevel = licenseLevel,
                DmxCredits = dmxCredits,
                AutomationCredits = automationCredits
            };
        }

        /// <summary>
        /// Builds the license release message, which holds only the sender and target IDs.
        /// </summary>
        public static ENetSympholightShareLicenseRelease CreateENet2ShareLicenseRelease(Guid senderId, Guid targetId)
        {
            return new ENetSympholightShareLicenseRelease()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ShareLicenseRelease,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the reply to a license share request. It carries the granted level, the result
        /// code and both credit counts.
        /// </summary>
        public static ENetSympholightShareLicenseResponseWithCredits CreateENet2ShareLicenseResponse(Guid senderId, Guid targetId, int licenseLevel, ENetSympholightCommandResult result, int dmxCredits, int automationCredits)
        {
            return new ENetSympholightShareLicenseResponseWithCredits()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ShareLicenseResponse,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                LicenseLevel = licenseLevel,
                Result = result,
                DmxCredits = dmxCredits,
                AutomationCredits = automationCredits
            };
        }

        /// <summary>
        /// Builds the reply to a license refresh. Its fields match the share response, and only the
        /// sub-layer and the message type differ.
        /// </summary>
        public static ENetSympholightShareLicenseRefreshResponseWithCredits CreateENet2ShareLicenseRefreshResponse(Guid senderId, Guid targetId, int licenseLevel, ENetSympholightCommandResult result, int dmxCredits, int automationCredits)
        {
            return new ENetSympholightShareLicenseRefreshResponseWithCredits()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ShareLicenseRefreshResponse,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                LicenseLevel = licenseLevel,
                Result = result,
                DmxCredits = dmxCredits,
                AutomationCredits = automationCredits
            };
        }

        /// <summary>
        /// Builds a generic command response. CommandMessageType names the Sympholight sub-layer
        /// being answered, and Status holds the outcome.
        /// </summary>
        public static ENetSympholightCommandResponse CreateENetSympholightCommandResponse(Guid senderId, Guid targetId, MessageLayer2Sympholight commandMessageType, ENetSympholightCommandResult status)
        {
            return new ENetSympholightCommandResponse()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.CommandResponse,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                CommandMessageType = commandMessageType,
                Status = status
            };
        }

        /// <summary>
        /// Builds the restart command, which holds only the sender and target IDs.
        /// </summary>
        public static ENetSympholightRestartCommand CreateENetSympholightRestartCommand(Guid senderId, Guid targetId)
        {
            return new ENetSympholightRestartCommand()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.RestartCommand,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the trigger-update command, which holds only the sender and target IDs.
        /// </summary>
        public static ENetSympholightTriggerUpdateCommand CreateENetSympholightTriggerUpdateCommand(Guid senderId, Guid targetId)
        {
            return new ENetSympholightTriggerUpdateCommand()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.TriggerUpdateCommand,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the reset-to-defaults command, which holds only the sender and target IDs.
        /// </summary>
        public static ENetSympholightResetToDefaultsCommand CreateENetSympholightResetToDefaultsCommand(Guid senderId, Guid targetId)
        {
            return new ENetSympholightResetToDefaultsCommand()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.ResetToDefaultsCommand,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the mute command. doMute is stored as the byte 1 or 0.
        /// </summary>
        public static ENetSympholightMuteCommand CreateENetSympholightMuteCommand(Guid senderId, Guid targetId, bool doMute)
        {
            return new ENetSympholightMuteCommand()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.MuteCommand,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                DoMute = (byte)(doMute ? 1 : 0)
            };
        }

        /// <summary>
        /// Builds the unload-show command, which holds only the sender and target IDs.
        /// </summary>
        public static ENetSympholightUnloadShowCommand CreateENetSympholightUnloadShowCommand(Guid senderId, Guid targetId)
        {
            return new ENetSympholightUnloadShowCommand()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.UnloadShowCommand,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the set-configuration message. This factory fills in only the sender and target
        /// IDs.
        /// </summary>
        public static ENetSympholightSetConfiguration CreateENetSympholightSetConfiguration(Guid senderId, Guid targetId)
        {
            return new ENetSympholightSetConfiguration()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.SetConfiguration,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the set-name message. This factory fills in only the sender and target IDs.
        /// </summary>
        public static ENetSympholightSetName CreateENetSympholightSetName(Guid senderId, Guid targetId)
        {
            return new ENetSympholightSetName()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.SetName,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds the set-network message. This factory fills in only the sender and target IDs.
        /// </summary>
        public static ENetSympholightSetNetwork CreateENetSympholightSetNetwork(Guid senderId, Guid targetId)
        {
            return new ENetSympholightSetNetwork()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.SetNetwork,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId
            };
        }

        /// <summary>
        /// Builds a clock sync request. It carries a transaction number and the request timestamp
        /// as a long, both as given.
        /// </summary>
        public static ENetSympholightSyncRequest CreateENetSympholightSyncRequest(Guid senderId, Guid targetId, uint transactionNumber, long requestTimestamp)
        {
            return new ENetSympholightSyncRequest()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.SyncRequest,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                TransactionNumber = transactionNumber,
                RequestTimestamp = requestTimestamp
            };
        }

        /// <summary>
        /// Builds a clock sync response. It carries the same transactionNumber and requestTimestamp
        /// fields as the sync request, plus the clock, the engine start time and the master clock
        /// distance, all stored as passed.
        /// </summary>
        public static ENetSympholightSyncResponse CreateENetSympholightSyncResponse(Guid senderId, Guid targetId, uint transactionNumber, long clock, long engineStartTime, long requestTimestamp, int masterClockDistance)
        {
            return new ENetSympholightSyncResponse()
            {
                MessageLayer1 = MessageLayer1ENet.Sympholight,
                MessageLayer2 = MessageLayer2Sympholight.SyncResponse,
                SenderInstanceId = senderId,
                TargetInstanceId = targetId,
                TransactionNumber = transactionNumber,
                Clock = clock,
                EngineStartTime = engineStartTime,
                RequestTimestamp = requestTimestamp,
                MasterClockDistance = masterClockDistance
            };
        }
        #endregion
    }
}
