/*
 * Turns raw RDM replies into typed data: a received frame becomes an RdmResponse, and its payload
 * can then be decoded into a supported-parameter list, status messages or a parameter-description
 * element. Discovery replies take their own path: the preamble is located, the fixed-size
 * discovery struct is copied out and checksum-checked, and DecodeUid then recovers the unique ID
 * from its paired bytes. The methods are static and keep no state apart from two lazily created
 * loggers. Structs are filled through the ReadStructFromBytes extension, so struct sizes from
 * Marshal.SizeOf decide how many bytes are copied. Failures are mostly logged and answered with
 * null or an empty result rather than an exception.
 */
namespace Torverex.Devices.Rdm.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    using log4net;

    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.AttributeDefinitions;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Rdm.Structs;

    internal sealed class RdmResponseHelper
    {
        #region Private Attributes

        /// <summary>
        /// Bounds of the parameter ID ranges that GetPidList leaves out of its result.
        /// </summary>
        private const ushort MUTE_RANGE_LOW = 0x7FE0;
        private const ushort MUTE_RANGE_HIGH = 0x7FFF;
        private const ushort USC_RANGE_LOW = 0xFFE0;

        /// <summary>
        /// Backing fields for Log and Notify, each created on first access and reused afterwards.
        /// </summary>
        private static ILog _log;
        private static ILog _notify;

        #endregion

        #region Private Properties

        private static ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger("Log", "RDM")); }
        }

        private static ILog Notify
        {
            get { return _notify ?? (_notify = LogManager.GetLogger("Notify", "RDM")); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Decodes a <see cref="RdmResponse"/> from the raw response data
        /// </summary>
        /// <param name="response">Response to decode</param>
        /// <param name="responseLength">Length of the response</param>
        /// <param name="srcPort">Port on which the response was received</param>
        /// <param name="packetId">Packet ID of the response</param>
        /// <returns><see cref="RdmResponse"/></returns>
        public static RdmResponse GetRdmResponseFromResponse(byte[] response, int responseLength, ushort srcPort, uint packetId)
        {
            // The buffer is sized to the marshalled header; the frame must hold this many bytes
            // plus the leading start code, otherwise null is returned.
            byte[] messageBytes = new byte[Marshal.SizeOf(typeof(RdmMessage))];
            if (response == null || responseLength > response.Length || response.Length < messageBytes.Length + 1)
            {
                Log.Error("Length of RDM response exceeds the received data.");
                return null;
            }

            // Index 0 holds the start code, so the header is copied from index 1.
            Buffer.BlockCopy(response, 1, messageBytes, 0, messageBytes.Length);

            RdmMessage message = messageBytes.ReadStructFromBytes<RdmMessage>();
            // The payload length is what remains of responseLength after the header, the two
            // checksum bytes and the start code; a frame shorter than that gives a negative value
            // and is rejected below.
            int payloadLength = responseLength - (messageBytes.Length + 2 + 1); // 2 = checksum, 1 = start code
            if (payloadLength < 0)
            {
                Log.Error("Payload length of RDM response is negative.");
                return null;
            }

            // The payload is copied from the fixed offset 24, so it must fit between there and the
            // end of the buffer; for example, a 40-byte buffer allows at most 16 payload bytes.
            if (payloadLength > response.Length - 24)
            {
                Log.Error("Payload length of RDM response exceeds the received data.");
                return null;
            }

            byte[] payloadBytes = new byte[payloadLength];
            Buffer.BlockCopy(response, 24, payloadBytes, 0, payloadLength);

            // Responses built here are always marked Normal and carry the given port and packet ID
            // unchanged.
            return new RdmResponse(message,
                    payloadBytes,
                    srcPort,
                    responseLength,
                    RdmResponseKind.Normal,
                    packetId);
        }

        /// <summary>
        /// Decode the payload from a <see cref="RdmResponse"/> to get a list of supported parameter ids.
        /// </summary>
        /// <param name="suppParamBytes">Payload</param>
        /// <returns>List with all supported parameter ids. If an error occurs an empty list is return.</returns>
        public static List<ushort> GetPidList(byte[] suppParamBytes)
        {
            List<ushort> resultPidList = new List<ushort>();

            if (suppParamBytes != null)
            {
                if (suppParamBytes.Length % 2 == 0)
                {
                    // Walks every byte but acts only on odd indexes, each time pairing the byte
                    // with its predecessor; for bytes b0 b1 b2 b3 the pairs are (b0,b1) at i=1 and
                    // (b2,b3) at i=3. An empty array yields an empty list without logging.
                    for (int i = 0; i < suppParamBytes.Length; i++)
                    {
                        if ((i + 1) % 2 == 0 && i != 0)
                        {
                            byte[] pidArr = { suppParamBytes[i - 1], suppParamBytes[i] };
                            ushort pid = pidArr.ToUInt16(0);
                            // The range checks compare the pid as read by ToUInt16, before the
                            // swap below, so the excluded ranges 0x7FE0–0x7FFF and 0xFFE0 upward
                            // refer to that byte order.
                            if (pid >= MUTE_RANGE_LOW && pid <= MUTE_RANGE_HIGH)
                            {
                                continue;
                            }

                            if (pid >= USC_RANGE_LOW)
                            {
                                continue;
                            }

                            // Bytes of pid are mixed up
                            resultPidList.Add(RdmEndian.SwapUInt16(pid));
                        }
                    }
                }
                else
                {
                    // An odd count would leave a dangling byte, so the whole payload is rejected
                    // and an empty list is returned.
                    Log.Error("The 'Supported Parameter' response payload has a odd number of bytes.");
                    return resultPidList;
                }
            }
            else
            {
                Log.Error("The 'Supported Parameter' response payload is empty.");
                return resultPidList;
            }

            return resultPidList;
        }

        /// <summary>
        /// Decode an <see cref="RdmDiscoveryMessage"/> for its valid payload data (<see cref="RdmUniqueId"/>).
        /// </summary>
        /// <param name="response">Discovery response message</param>
        /// <returns><see cref="RdmUniqueId"/> from the <see cref="RdmDiscoveryMessage"/></returns>
        public static RdmUniqueId? DecodeUid(RdmDiscoveryMessage response)
        {
            // Discovery replies send each byte twice, once ORed with 0xAA and once ORed with 0x55;
            // ANDing the pair restores the byte. For example, 0x12 arrives as 0xBA and 0x57, and
            // 0xBA & 0x57 = 0x12.
            byte[] manufMsb = { (byte)(response.ManufacturerId1MSBAA & response.ManufacturerId1MSB55), (byte)(response.ManufacturerId0LSBAA & response.ManufacturerId0LSB55) };
            short manufId = manufMsb.ToInt16(0);

            // The four device ID bytes are recovered the same way and placed most significant
            // first in the array.
            byte[] devMsb = { (byte)(response.DeviceId3MSBAA & response.DeviceId3MSB55), (byte)(response.DeviceId2AA & response.DeviceId255), (byte)(response.DeviceId1AA & response.DeviceId155), (byte)(response.DeviceId0LSBAA & response.DeviceId0LSB55) };
            uint devId = devMsb.ToUInt32(0);

            byte[] checksumMsb = { (byte)(response.Checksum1MSBAA & response.Checksum1MSB55), (byte)(response.Checksum0MSBAA & response.Checksum0MSB55) };
            short checksum = checksumMsb.ToInt16(0);
            // The expected checksum is computed over the whole struct serialized back to bytes.
            ushort calcChecksum = RdmChecksumHelper.CalcDiscUniqueBranchResponseChecksum(response.StructureToBytes());

            // A UID is returned only when the received and computed checksums match and the
            // computed value is non-zero; otherwise the result is null.
            if (checksum == calcChecksum && calcChecksum != 0)
            {
                return new RdmUniqueId((ushort)manufId, devId);
            }

            return null;
        }

        /// <summary>
        /// Decodes a Parameter Description response payload and creates a <see cref="RdmElement"/> representation of it.
        /// </summary>
        /// <param name="paramDescBytes">Payload of the response</param>
        /// <param name="portDevice">Port on which the request for the response was sent and received</param>
        /// <param name="element">Device/SubDevice on which the request was sent</param>
        /// <returns>new <see cref="RdmElement"/></returns>
        public static RdmElement GetRdmParamDescFromResponsePayload(byte[] paramDescBytes, RdmPortDevice portDevice, RdmTopologyElement element)
        {
            RdmElement resultElement = null;

            if (element == null)
            {
                Log.Error("The topology element has been null.");
                return resultElement;
            }

            if (paramDescBytes == null)
            {
                Log.Error($"{element.Id.ManufacturerId:X4}:{element.Id.DeviceId:X8}:{element.Id.SubDeviceIndex.GetValueOrDefault()} The parameter description was empty.");
                return resultElement;
            }

            // Accepts payloads from 20 bytes up to the marshalled size of RdmParameterDescription;
            // shorter or longer payloads return null.
            if (paramDescBytes.Length < 20 ||
                paramDescBytes.Length > Marshal.SizeOf(typeof(RdmParameterDescription)))
            {
                Log.Error($"{element.Id.ManufacturerId:X4}:{element.Id.DeviceId:X8}:{element.Id.SubDeviceIndex.GetValueOrDefault()} The length of the parameter description wasn't correct (Length={paramDescBytes.Length}).");
                return resultElement;
            }

            RdmParameterDescription paramDesc = paramDescBytes.ReadStructFromBytes<RdmParameterDescription>();

            // The element is created before the enum check, so a description with undefined enum
            // values still yields an element, just without attributes. Its priority comes from the
            // ParameterDescription entry of the design-time lookup table.
            resultElement = new RdmElement(DateTime.Now, $"ParameterDescription {paramDesc.pid:X4}", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.ParameterDescription).DefaultSchedulerPriority, element.RdmRunTimeModel, element);

            // Each raw byte must be a defined value of its enum before it is cast for the typed
            // attributes below.
            if (Enum.IsDefined(typeof(RdmAccessibilityClass), paramDesc.commandClass) == false ||
                Enum.IsDefined(typeof(RdmSensorUnit), paramDesc.unit) == false ||
                Enum.IsDefined(typeof(RdmSensorPrefix), paramDesc.prefix) == false ||
                Enum.IsDefined(typeof(RdmDataType), paramDesc.dataType) == false)
            {
                Log.Error($"{element.Id.ManufacturerId:X4}:{element.Id.DeviceId:X8}:{element.Id.SubDeviceIndex.GetValueOrDefault()} The parameter descriptions contains enum values which are not defined.");
                return resultElement;
            }

            resultElement.AddAttribute(new RdmUInt16Attribute("ParameterId", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, paramDesc.pid, DateTime.Now, false, null));
            resultElement.AddAttribute(new RdmByteAttribute("PackageDataLength", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, paramDesc.pdlSize, DateTime.Now, false, null));
            resultElement.AddAttribute(new RdmDataTypeAttribute("DataType", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, (RdmDataType)paramDesc.dataType, DateTime.Now, null));
            resultElement.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, (RdmAccessibilityClass)paramDesc.commandClass, DateTime.Now, null));
            resultElement.AddAttribute(new RdmSensorUnitAttribute("Unit", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, (RdmSensorUnit)paramDesc.unit, DateTime.Now, false, null));
            resultElement.AddAttribute(new RdmPrefixAttribute("Prefix", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, (RdmSensorPrefix)paramDesc.prefix, DateTime.Now, false, null));
            resultElement.AddAttribute(new RdmStringAttribute("Description", portDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, resultElement, paramDesc.description.ByteArrayToString(), DateTime.Now, false, null));

            // Limits come back null for non-numeric types or when min and max are equal; in that
            // case no Min/Max attributes are added.
            GetMinMaxLimitFromParameterDesc(paramDesc, out IComparable min, out IComparable max);

            if (min != null && max != null)
            {
                resultElement.AddAttribute(new RdmComparableAttribute("Min", element.RdmRunTimeModel, resultElement, min, DateTime.Now, false, null));
                resultElement.AddAttribute(new RdmComparableAttribute("Max", element.RdmRunTimeModel, resultElement, max, DateTime.Now, false, null));
            }

            return resultElement;
        }

        /// <summary>
        /// Decodes the response to a <see cref="RdmParameterId.Status" /> request.
        /// </summary>
        /// <param name="response">Response with payload</param>
        /// <returns>Registered/Removed <see cref="RdmStatusMessage" />s</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="response" /> is null.</exception>
        public static RdmStatusMessage[] GetStatusMessages(RdmResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            RdmMessage message = (RdmMessage)response.MessageStruct;
            // Only GET responses carry status messages; any other command class yields null.
            if (message.CommandClass != RdmCommandClass.GetResponse)
            {
                return null;
            }

            // Each status message takes 9 bytes, so the declared length must be a non-zero
            // multiple of 9. For example, 27 gives three messages, read from offsets 0, 9 and 18.
            if (message.PayloadLength % 9 != 0 || message.PayloadLength < 9)
            {
                return null;
            }

            // The header's payload length is used only if the received payload actually holds that
            // many bytes.
            if (response.PayloadBytes == null || response.PayloadBytes.Length < message.PayloadLength)
            {
                return null;
            }

            int count = message.PayloadLength / 9;
            RdmStatusMessage[] messages = new RdmStatusMessage[count];

            for (int i = 0; i < count; i++)
            {
                byte[] currentMessageBytes = response.PayloadBytes.SubArray(i * 9, 9);
                messages[i] = currentMessageBytes.ReadStructFromBytes<RdmStatusMessage>();
            }

            return messages;
        }

        /// <summary>
        /// Get the start index of the preamble from the response data.
        /// </summary>
        /// <param name="rdmData">The rdm data.</param>
        /// <param name="startIndex">Index of the preamble.</param>
        /// <returns><see langword="true"/> if a preamble was found; otherwise <see langword="false"/></returns>
        public static bool GetPreambleLength(byte[] rdmData, out int startIndex)
        {
            // startIndex stays -1 whenever false is returned.
            startIndex = -1;

            // The scan needs at least 17 bytes from its start position, so shorter data is
            // rejected without scanning.
            if (rdmData == null || rdmData.Length < 17)
            {
                return false;
            }

            // find preamble
            int maxIndex = rdmData.Length - 17;
            bool foundPreamble = false;

            // Scans backwards, so the last 0xAA at or before index Length-17 is taken. For
            // example, in a 24-byte buffer the scan starts at index 7, and with 0xAA at indexes 3
            // and 7, startIndex becomes 7.
            for (int i = maxIndex; i >= 0; i--)
            {
                if (rdmData[i] != 0xAA)
                {
                    continue;
                }

                startIndex = i;
                foundPreamble = true;
                break;
            }

            return foundPreamble;
        }

        /// <summary>
        /// Decodes the raw response data to a <see cref="RdmDiscoveryMessage"/>
        /// </summary>
        /// <param name="rdmData">The rdm data.</param>
        /// <param name="discoveryMessage">The discovery message.</param>
        /// <returns><see langword="true"/> if successful; otherwise <see langword="false"/></returns>
        public static bool DecodeDiscoveryResponse(byte[] rdmData, out RdmDiscoveryMessage discoveryMessage)
        {
            // A default struct is assigned first so that the out parameter is set on every failure
            // path.
            discoveryMessage = new RdmDiscoveryMessage();
            if (!GetPreambleLength(rdmData, out int startIndex))
            {
                return false;
            }

            // The number of bytes copied from startIndex is the marshalled struct size, whatever
            // the count of bytes after the preamble.
            byte[] messageBytes = new byte[Marshal.SizeOf(typeof(RdmDiscoveryMessage))];

            // copy data from index of the preamble
            Buffer.BlockCopy(rdmData, startIndex, messageBytes, 0, messageBytes.Length);

            // The raw bytes are validated before being read into the struct, so an invalid
            // checksum leaves discoveryMessage at its default.
            if (RdmChecksumHelper.IsRdmDiscoveryResponseValid(messageBytes) == false)
            {
                return false;
            }

            discoveryMessage = messageBytes.ReadStructFromBytes<RdmDiscoveryMessage>();
            return true;
        }

        /// <summary>
        /// Decode the minimum and maximum limits from a parameter description.
        /// </summary>
        /// <param name="desc">The parameter description.</param>
        /// <param name="min">The minimum value of the parameter.</param>
        /// <param name="max">The maximum value of the parameter.</param>
        private static void GetMinMaxLimitFromParameterDesc(RdmParameterDescription desc, out IComparable min, out IComparable max)
        {
            RdmDataType type = (RdmDataType)desc.dataType;
            min = null;
            max = null;
            // Both limits are read as 32-bit values and narrowed per data type below; a narrowing
            // cast keeps only the low-order bits, so 0x000000FF cast to sbyte becomes -1.
            uint minValue = desc.minValue.ToUInt32(0);
            uint maxValue = desc.maxValue.ToUInt32(0);

            // Equal limits are treated as no limits, leaving both null.
            if (minValue != maxValue)
            {
                switch (type)
                {
                    // Bit fields, ASCII and NotDefined get no numeric limits; any data type not
                    // listed in these cases throws ArgumentOutOfRangeException.
                    case RdmDataType.NotDefined:
                        break;
                    case RdmDataType.BitField:
                        break;
                    case RdmDataType.Ascii:
                        break;
                    case RdmDataType.UnsignedByte:
                        min = (byte)minValue;
                        max = (byte)maxValue;
                        break;
                    case RdmDataType.SignedByte:
                        min = (sbyte)minValue;
                        max = (sbyte)maxValue;
                        break;
                    case RdmDataType.UnsignedWord:
                        min = (ushort)minValue;
                        max = (ushort)maxValue;
                        break;
                    case RdmDataType.SignedWord:
                        min = (short)minValue;
                        max = (short)maxValue;
                        break;
                    case RdmDataType.UnsignedDword:
                        min = minValue;
                        max = maxValue;
                        break;
                    case RdmDataType.SignedDword:
                        min = (int)minValue;
                        max = (int)maxValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // After narrowing, a signed type can put min above max. For example, a SignedByte min
            // of 0x01 and max of 0xFF become 1 and -1, so the two are swapped to keep min <= max.
            if (min != null && min.CompareTo(max) > 0)
            {
                IComparable temp = min;
                min = max;
                max = temp;
            }
        }

        #endregion
    }
}
