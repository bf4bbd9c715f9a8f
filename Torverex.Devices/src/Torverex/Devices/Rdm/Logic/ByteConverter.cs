/*
 * Converts between raw RDM bytes and the model's structures. It splits a received packet into a
 * TimingPreamble header and a payload, and splits payloads into parameter ids or 9-byte status
 * messages. It also finds and checks discovery replies and turns them into a unique id, and builds
 * a parameter-description element with its attributes for the run-time model. All methods are
 * static and keep no state beyond two lazily created loggers. Malformed content leads to a logged
 * error and a null result, an empty result or false, while ToStatusMessages throws for a null
 * response.
 */
using A;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class ByteConverter
    {
        #region Fields

        private static ILog log;
        private static ILog secondaryLog;

        /// <summary>
        /// Created on first access and cached in its field; both loggers pass the same second
        /// argument to GetLogger.
        /// </summary>
        private static ILog Log
        {
            get { return log ?? (log = LogManager.GetLogger(LFD.K(5051), LFD.K(5058))); }
        }

        private static ILog SecondaryLog
        {
            get { return secondaryLog ?? (secondaryLog = LogManager.GetLogger(LFD.K(1023), LFD.K(5058))); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Reads an RDM response from the bytes received from the interface
        /// </summary>
        /// <param name="data">Received bytes</param>
        /// <param name="maxLenEnteredToUsbPro">Length of the received data</param>
        /// <param name="sourceUid">Source port</param>
        /// <param name="transId">Packet id</param>
        /// <returns>The response, or null if the data is too short</returns>
        public static RdmResponse ToRdmResponse(byte[] data,
            int maxLenEnteredToUsbPro, ushort sourceUid, uint transId)
        {
            //Array wont be null or empty here but it could be a bad structure
            //so we verify it here and return null if the packet was garbage
            byte[] packet = new byte[Marshal.SizeOf(typeof(TimingPreamble))];
            // The header is copied from index 1 onward, so data needs at least one byte more than
            // the TimingPreamble size.
            if (data.Length < packet.Length + 1)
            {
                Log.Error(LFD.K(18914));
                return null;
            }
            Buffer.BlockCopy(data, 1, packet, 0, packet.Length);

            // The header struct is read from the copied header bytes only, not from the whole
            // buffer.
            var dataStructRaw = ByteConversion.ReadStructFromBytes<TimingPreamble>(packet);
            // Example: a total exactly three bytes above the header size gives an empty payload,
            // and one byte more gives a one-byte payload.
            int len = maxLenEnteredToUsbPro - (packet.Length + 2 + 1); //start code + PDL + checksum
            // A negative length means the reported total cannot hold a header and its framing, and
            // falls through to the error below.
            if (len >= 0)
            {
                var payloadBytes = new byte[len];

                // The payload is read from a fixed offset in data rather than from the end of the
                // copied header.
                Buffer.BlockCopy(
                    data,
                    24,
                    payloadBytes,
                    00,
                    len);

                // sourceUid is stored as the response's SourcePort and the reported total as its
                // DataLength; every response built here is marked Valid.
                var retVal = new RdmResponse(dataStructRaw, payloadBytes, sourceUid, maxLenEnteredToUsbPro, RdmResponseKind.Valid, transId);
                return retVal;
            }
            Log.Error(LFD.K(18914));
            return null;
        }

        /// <summary>
        /// Packet bytes come off from the major word from the USB Pro wrapper, this converts to proper pairs
        /// for use with an actual RDM packet
        /// </summary>
        /// <param name="data">Packet Data</param>
        /// <returns></returns>
        public static List<ushort> ToParameterIds(byte[] data)
        {
            // The method returns this list on every path and never returns null; the error cases
            // return it empty.
            var retVal = new List<ushort>();
            if (data != null)
            {
                var paramDataLen = data.Length;
                // Odd lengths are rejected as a whole, so no partial pairs are read.
                if (paramDataLen % 2 == 0)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        //take every 2 bytes, that are in pairs for Big vs Little Endian
                        //make them in to a ushort skipping invalid values
                        if ((i + 1) % 2 == 0 && i != 0)
                        {
                            // Runs at each odd index, pairing data[i - 1] with data[i]: six bytes
                            // give three values, from indices 0-1, 2-3 and 4-5.
                            var retUInt16 =
                                ByteConversion.ToUInt16(
                                    new byte[] {data[i - 1], data[i]},
                                    0);
                            // Values from 0x7FE0 to 0x7FFF inclusive are dropped; for example
                            // 0x7FF0 is skipped while 0x8000 passes on.
                            if (retUInt16 < 0x7FE0 || retUInt16 > 0x7FFF)
                            {
                                // Values at or above 0xFFE0 are dropped as well, such as 0xFFF0.
                                // Both range tests apply to the value before the swap call below.
                                if (retUInt16 < 0xFFE0)
                                {
                                    //swap bytes after all testing is complete
                                    retVal.Add(Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(retUInt16));
                                }
                            }
                        }
                    }
                    return retVal;
                }
                // Reached for a non-null array of odd length.
                Log.Error(LFD.K(19001));
                return retVal;
            }
            // Reached for null input.
            Log.Error(LFD.K(19141));
            return retVal;
        }

        /// <summary>
        /// Returns null when the checksum decoded from the masks differs from the one computed over
        /// the struct bytes, or when the computed checksum is zero.
        /// </summary>
        public static RdmUniqueId? ToUniqueId(DiscoveryUniqueBranchResponseStruct discoveryResponseStruct)
        {
            //take the high word, and the low word, find each bit of the mask,
            //calculate the checksum and move on
            //we take the first two bytes, AND them with the high word mask(in to one)
            //same with the low bytes and the low word mask
            short discoveryDeviceIdHighWord =
                ByteConversion.ToInt16(
                    new byte[]
                    {
                        (byte) (discoveryResponseStruct.EuidHighMask1Low & discoveryResponseStruct.EuidHighMask0High),
                        (byte) (discoveryResponseStruct.EuidLowMask1High & discoveryResponseStruct.EuidLowMask0Low)
                    },
                    0);
            // The four device-id bytes are placed in this order before ByteConversion.ToUInt32
            // reads them from index 0.
            var discoveryDeviceIdLowDword = ByteConversion.ToUInt32(
                    new byte[]
                    {
                        (byte) (discoveryResponseStruct.DeviceIdLowMask0Low & discoveryResponseStruct.DeviceIdLowMask1Low),
                        (byte) (discoveryResponseStruct.DeviceIdLowMask0High & discoveryResponseStruct.DeviceIdLowMask1High),
                        (byte) (discoveryResponseStruct.DeviceIdHighMask0Low & discoveryResponseStruct.DeviceIdHighMask1Low),
                        (byte) (discoveryResponseStruct.DeviceIdHighMask0High & discoveryResponseStruct.DeviceIdHighMask1High)
                    },
                    0);

            //from the checksum mask convert
            short discoveryResponseMaskChecksum =
                ByteConversion.ToInt16(
                    new byte[]
                    {
                        (byte) (discoveryResponseStruct.Mask1Low & discoveryResponseStruct.Mask0Low),
                        (byte) (discoveryResponseStruct.Mask1High & discoveryResponseStruct.Mask0High)
                    },
                    0);
            //checksum needs to be calculated by getting everything but the checksum bytes once stored in the rest of the packet
            var byteArray = ByteConversion.StructureToBytes(discoveryResponseStruct);
            // The whole struct, checksum fields included, is serialized and passed in; which bytes
            // count toward the sum is decided inside RdmSearch.
            var checksum = RdmSearch.CalculateChecksumDiscoveryResponse(byteArray);
            // A zero computed checksum counts as a failed decode even when the decoded checksum is
            // also zero.
            if (discoveryResponseMaskChecksum == checksum && checksum != 0)
            {
                // The high word is held as a short above and cast to ushort here, which keeps its
                // bit pattern.
                return new RdmUniqueId((ushort) discoveryDeviceIdHighWord, discoveryDeviceIdLowDword);
            }
            return null;
        }

        /// <summary>
        /// Returns null when parent or retVal is null, or when retVal's length lies outside the
        /// range from 20 bytes to the size of ParameterDescriptionPayload; each such case is
        /// logged.
        /// </summary>
        public static RdmElement ToParameterDescriptionElement(byte[] retVal, RdmPort port, RdmTopologyElement parent)
        {
            RdmElement element = null;
            if (parent != null)
            {
                if (retVal != null)
                {
                    if (retVal.Length >= 20 && retVal.Length <= Marshal.SizeOf(typeof(ParameterDescriptionPayload)))
                    {
                        var retStruct = ByteConversion.ReadStructFromBytes<ParameterDescriptionPayload>(retVal);
                        // The element is created before the enum checks, so it is still returned
                        // when they fail, just without attributes.
                        element = new RdmElement(DateTime.Now,
                            string.Format(LFD.K(8445),
                                LFD.K(8034),
                                retStruct.ParameterId), port.RdmControllerDevice.RdmManager.RdmModelManager.DesignTimeModel
                                .LookupTable.GetEntry(RdmParameterId.ParameterDescription)
                                .DefaultSchedulerPriority, parent.RdmRunTimeModel, parent);

                        // All four raw fields must match a defined member of their enum; a single
                        // undefined value leaves the element with no attributes at all.
                        if (System.Enum.IsDefined(typeof(RdmAccessibilityClass), retStruct.Access) &&
                            System.Enum.IsDefined(typeof(RdmSensorUnit), retStruct.UnitCode) &&
                            System.Enum.IsDefined(typeof(RdmSensorPrefix), retStruct.PrefixExponent) &&
                            System.Enum.IsDefined(typeof(RdmDataType), retStruct.RdmDataType))
                        {
                            element.AddAttribute(new RdmUInt16Attribute(LFD.K(19246),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                retStruct.ParameterId,
                                DateTime.Now, false, null));
                            element.AddAttribute(new RdmDescriptionAttribute(LFD.K(9122),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                retStruct.Description, DateTime.Now, false, null));
                            element.AddAttribute(new RdmDataTypeAttribute(LFD.K(9157),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                (RdmDataType) retStruct.RdmDataType, DateTime.Now, null));
                            element.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                (RdmAccessibilityClass) retStruct.Access, DateTime.Now, null));
                            element.AddAttribute(new RdmSensorUnitAttribute(LFD.K(9174),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                (RdmSensorUnit) retStruct.UnitCode, DateTime.Now, false, null));
                            element.AddAttribute(new RdmSensorPrefixAttribute(LFD.K(9183),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                (RdmSensorPrefix) retStruct.PrefixExponent, DateTime.Now, false, null));
                            element.AddAttribute(new RdmStringAttribute(LFD.K(10730),
                                port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel, element,
                                ByteConversion.ByteArrayToString(retStruct.DescriptionString), DateTime.Now, false, null));
                            // Minimum and maximum are added only as a pair; EvaluateMinMaxValue
                            // leaves both null when the raw limits are equal or the data type has
                            // no numeric range.
                            IComparable maximum, minimum;
                            EvaluateMinMaxValue(retStruct, out minimum, out maximum);
                            if (minimum != null && maximum != null)
                            {
                                element.AddAttribute(new RdmComparableAttribute(LFD.K(9108),
                                    parent.RdmRunTimeModel, element,
                                    minimum, DateTime.Now, false, null));
                                element.AddAttribute(new RdmComparableAttribute(LFD.K(9115),
                                    parent.RdmRunTimeModel, element,
                                    maximum, DateTime.Now, false, null));
                            }
                        }
                        else
                        {
                            // Logs the parent's manufacturer, device and sub-device index, with
                            // the index as 0 when it has no value.
                            Log.Error(string.Format(LFD.K(19269),
                                parent.Id.ManufacturerId, parent.Id.DeviceId, parent.Id.SubDeviceIndex.GetValueOrDefault()));
                        }
                    }
                    else
                    {
                        // Same identifiers as above, plus the actual payload length that failed
                        // the size check.
                        Log.Error(string.Format(LFD.K(19447),
                            parent.Id.ManufacturerId, parent.Id.DeviceId, parent.Id.SubDeviceIndex.GetValueOrDefault(), retVal.Length));
                    }
                }
                else
                {
                    Log.Error(string.Format(LFD.K(19621),
                        parent.Id.ManufacturerId, parent.Id.DeviceId, parent.Id.SubDeviceIndex.GetValueOrDefault()));
                }
            }
            else
            {
                // With no parent there is no identity to log and no model to attach to, so a
                // generic message is written and null is returned.
                Log.Error(LFD.K(19730));
            }
            return element;
        }

        /// <summary>
        /// Reads the status messages from the payload of a GET response
        /// </summary>
        /// <param name="response">The response</param>
        /// <returns>The status messages, or null if the response holds none</returns>
        public static RdmStatusMessage[] ToStatusMessages(RdmResponse response)
        {
            // A null response throws, unlike the null results below, which signal content that
            // cannot be read.
            if (response == null)
            {
                throw new ArgumentNullException(LFD.K(19801));
            }
            // The message struct is cast directly, so the response must carry a TimingPreamble.
            var responseStructReference = (TimingPreamble)response.MessageStruct;
            //response structure - if one of the other Ack responses was there
            if (responseStructReference.CommandClass != RdmCommandClass.GetResponse)
            {
                return null;
            }
            // MessageLength must be a non-zero multiple of 9, one 9-byte record per status
            // message: 27 gives three records, while 0 or 20 give null.
            if (responseStructReference.MessageLength % 9 != 0 || responseStructReference.MessageLength < 9)
            {
                return null;
            }
            var count = responseStructReference.MessageLength / 9;
            // The payload must hold every record; a shorter payload returns null instead of
            // reading past its end.
            if (response.PayloadBytes == null || response.PayloadBytes.Length < count * 9)
            {
                return null;
            }
            var retVal = new RdmStatusMessage[count];
            for (int i = 0; i < count; i++)
            {
                // Record i covers bytes i*9 through i*9+8, so three records start at offsets 0, 9
                // and 18.
                var statusMessageBytes = ByteConversion.SubArray(response.PayloadBytes, i * 9, 9);
                retVal[i] = ByteConversion.ReadStructFromBytes<RdmStatusMessage>(statusMessageBytes);
            }
            return retVal;
        }

        /// <summary>
        /// Returns true with the index of the matching byte; on failure the index is left at -1.
        /// </summary>
        public static bool TryFindDiscoveryResponseStart(byte[] retVal, out int domainResponseStartIndex)
        {
            domainResponseStartIndex = -1;
            if (retVal != null && retVal.Length >= 17) //a discovery response needs at least 17 bytes, since it goes backwards an array can be larger
            {
                // Scanning starts at Length - 17 so any match leaves at least 17 bytes from it
                // onward. A 20-byte array is scanned from index 3 down to 0, and the match nearest
                // the end wins.
                for (int i = retVal.Length - 17; i >= 0; i--)
                {
                    //start from the back byte and move forward until there is discovery start byte
                    if (retVal[i] == 0xAA)
                    {
                        domainResponseStartIndex = i;
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool TryReadDiscoveryResponse(byte[] retVal, out DiscoveryUniqueBranchResponseStruct discoveryPacket)
        {
            discoveryPacket = default(DiscoveryUniqueBranchResponseStruct);
            int domainResponseStartIndex;
            if (!TryFindDiscoveryResponseStart(retVal, out domainResponseStartIndex))
            {
                return false;
            }
            // Exactly the struct's size is copied from the start index, and the struct is only
            // read after RdmSearch accepts those bytes.
            var discoveryPacketBytes = new byte[Marshal.SizeOf(typeof(DiscoveryUniqueBranchResponseStruct))];
            Buffer.BlockCopy(retVal, domainResponseStartIndex, discoveryPacketBytes, 0, discoveryPacketBytes.Length);
            if (!RdmSearch.IsValidDiscoveryResponse(discoveryPacketBytes))
            {
                // On rejection discoveryPacket stays the default struct.
                return false;
            }
            discoveryPacket = ByteConversion.ReadStructFromBytes<DiscoveryUniqueBranchResponseStruct>(discoveryPacketBytes);
            return true;
        }

        /// <summary>
        ///     Not all devices will have min and max, so be ready for null be returned
        /// </summary>
        /// <param name="descriptionStruct"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        private static void EvaluateMinMaxValue(ParameterDescriptionPayload descriptionStruct, out IComparable minimum, out IComparable maximum)
        {
            // The raw type byte is cast without a range check here; ToParameterDescriptionElement
            // checks it with Enum.IsDefined before calling.
            var rdmDataType = (RdmDataType) descriptionStruct.RdmDataType;
            minimum = null;
            maximum = null;
            // Both limits are read as 32-bit values from their byte arrays and narrowed per data
            // type below.
            var maxValue32 = ByteConversion.ToUInt32(descriptionStruct.MaxValueAsByteArray, 0);
            var minValue32 = ByteConversion.ToUInt32(descriptionStruct.MinValueAsByteArray, 0);
            // Equal raw limits count as no range at all, so both outputs stay null.
            if (maxValue32 != minValue32)
            {
                switch (rdmDataType)
                {
                    // NotDefined, BitField and Ascii get no numeric limits.
                    case RdmDataType.NotDefined:
                        break;
                    case RdmDataType.BitField:
                        break;
                    case RdmDataType.Ascii:
                        break;
                    // The casts in these cases keep only the low-order bits of the 32-bit value,
                    // and the signed casts reinterpret them: a raw 0xFF read as SignedByte becomes
                    // -1.
                    case RdmDataType.UnsignedByte:
                        minimum = (byte) minValue32;
                        maximum = (byte) maxValue32;
                        break;
                    case RdmDataType.SignedByte:
                        minimum = (sbyte) minValue32;
                        maximum = (sbyte) maxValue32;
                        break;
                    case RdmDataType.UnsignedWord:
                        minimum = (ushort) minValue32;
                        maximum = (ushort) maxValue32;
                        break;
                    case RdmDataType.SignedWord:
                        minimum = (short) minValue32;
                        maximum = (short) maxValue32;
                        break;
                    case RdmDataType.UnsignedDword:
                        minimum = minValue32;
                        maximum = maxValue32;
                        break;
                    case RdmDataType.SignedDword:
                        minimum = (int) minValue32;
                        maximum = (int) maxValue32;
                        break;
                    // Any data type not listed above throws ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Both values share one boxed type here, so CompareTo works. A SignedByte range given
            // as 10 and -5 is swapped to -5 and 10.
            if (minimum != null && minimum.CompareTo(maximum) > 0)
            {
                //flip min and max if they are out of order
                var temp = minimum;
                minimum = maximum;
                maximum = temp;
            }
        }

        #endregion
    }
}
