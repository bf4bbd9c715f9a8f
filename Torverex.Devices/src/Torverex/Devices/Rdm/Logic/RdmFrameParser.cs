/*
 * Turns raw RDM byte buffers into typed frames and model objects, and keeps no state beyond a
 * logger. A discovery reply is located in a receive buffer by GetMuteCmdStartPosition (through
 * TryGetDiscoveryResponseFrameFromBytes), and IsValidRdmDiscoveryResponse then pulls the unique id
 * out of it. Other helpers split a full response into header and payload, read muted-device lists
 * and status-message arrays, and build a parameter-description element whose value range comes
 * from GetMinMax. Bad input is mostly reported by returning null, an empty list or false, often
 * after logging, rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Frames;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using log4net;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmFrameParser
    {
        /// <summary>
        /// The logger is looked up from LogManager on every access instead of being cached in a
        /// field.
        /// </summary>
        private static ILog Logger => LogManager.GetLogger(Log4NetLoggers.Repository, Log4NetLoggers.RdmLogger);

        /// <summary>
        /// Expects one byte before the header, then the header, then payload; len is the count of
        /// valid bytes in buffer. Returns null, after logging, when len cannot hold the header plus
        /// three further bytes.
        /// </summary>
        public static RdmResponseFrame ParseRdmResponse(byte[] buffer, int len, ushort port, uint transactionNumber)
        {
            // The header size comes from the marshalled struct size, so the copy follows the
            // struct layout.
            var bufferHeader = new byte[Marshal.SizeOf(typeof(RdmPacketHeader))];
            Buffer.BlockCopy(buffer, 1, bufferHeader, 0, bufferHeader.Length);
            var oRdmPacketHeader = Utility.ByteArrayToStructure<RdmPacketHeader>(bufferHeader);

            // Payload length is len minus the header and three other bytes: the leading byte
            // skipped above and two more. For example, with a header of H bytes and len = H + 8,
            // five payload bytes are copied.
            var iNumRealData = len - (bufferHeader.Length + 2 + 1);
            if (iNumRealData < 0)
            {
                Logger.Error("Response of RDM package received, but the length is shorter than 27 bytes. Can't be a valide RDM response");
                return null;
            }

            var abRealData = new byte[iNumRealData];
            // The payload is read from a fixed offset of 24 in buffer.
            Buffer.BlockCopy(buffer, 24, abRealData, 0, iNumRealData);
            return new RdmResponseFrame(oRdmPacketHeader, abRealData, port, len, RdmFrameType.RdmDiscovery, transactionNumber);
        }

        /// <summary>
        /// Reads data as consecutive two-byte values and returns each accepted one byte-swapped.
        /// Null or odd-length input is logged and yields an empty list; an empty array yields an
        /// empty list without logging.
        /// </summary>
        public static List<ushort> ParseMuteResponse(byte[] data)
        {
            var list = new List<ushort>();
            if (data == null)
            {
                Logger.Error("null as muted string given");
                return list;
            }

            if (data.Length % 2 != 0)
            {
                Logger.Error("uneven number of bytes; no valid muted string");
                return list;
            }

            // Only odd indices do work, each combining data[i - 1] and data[i], so a 6-byte array
            // is read as the pairs (0,1), (2,3) and (4,5).
            for (var i = 0; i < data.Length; i++)
            {
                if ((i + 1) % 2 != 0 || i == 0)
                {
                    continue;
                }

                var value = Utility.ByteArrayToUInt16(new[] { data[i - 1], data[i] }, 0);
                // Values from 32736 through 32767 and values of 65504 or more are dropped, all
                // others are kept; for example 32735 is kept, while 32736 and 65504 are not.
                if (value < 32736 || value > 32767)
                {
                    if (value < 65504)
                    {
                        // The swap happens after filtering, so the range checks above apply to the
                        // value as read, not to the swapped value stored in the list.
                        list.Add(RdmEndian.SwapUInt16(value));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Each byte of the unique id and of the checksum arrives as two bytes, and the real byte
        /// is recovered by ANDing the pair. Returns the id only when the received checksum equals
        /// the one calculated over the whole frame and that calculated checksum is not zero;
        /// otherwise null.
        /// </summary>
        public static RdmUniqueId? IsValidRdmDiscoveryResponse(RdmDiscoveryResponseFrame frame)
        {
            // Byte order differs per field: manufacturer bytes are passed low byte first, device
            // bytes starting with DevMSB4, so each result depends on how Utility reads its array.
            var manValue = Utility.ByteArrayToInt16(new[] { (byte)(frame.ManLSB & frame.ManLSBxor), (byte)(frame.ManMSB & frame.ManMSBxor) }, 0);
            var devValue = Utility.ByteArrayToUInt32(new[] { (byte)(frame.DevMSB4 & frame.DevMSB4xor), (byte)(frame.DevMSB3 & frame.DevMSB3xor),
                (byte)(frame.DevMSB2 & frame.DevMSB2xor), (byte)(frame.DevMSB1 & frame.DevMSB1xor)}, 0);
            var checkSumReceived = Utility.ByteArrayToInt16(new[] { (byte)(frame.CsLSB & frame.CsLSBxor), (byte)(frame.CsMSB & frame.CsMSBxor) }, 0);
            var checkSumCalculated = RdmChecksum.CalculateUniqueIdCheckSum4Byte(Utility.StructureToByteArrayLittleEndian(frame));

            // A zero calculated checksum is rejected even when the received one matches it.
            if (checkSumReceived != checkSumCalculated || checkSumCalculated == 0)
            {
                return null;
            }

            return new RdmUniqueId((ushort)manValue, devValue);
        }

        /// <summary>
        /// Builds a PID_PARAMETER_DESCRIPTION element from a get-description payload. Returns null
        /// when the parent element or the data is null, or when the data is shorter than 20 bytes
        /// or longer than GetDescriptionResponseFrame.
        /// </summary>
        public static RdmElement CreateBuiltInRdmElementFromGetDescriptionResponse(byte[] realData, RdmPortDevice rdmPortDevice, RdmTopologyElement rdmTopologyElement)
        {
            RdmElement obj = null;
            if (rdmTopologyElement == null)
            {
                Logger.Error("parent model element is null");
                return obj;
            }

            if (realData == null)
            {
                Logger.Error($"given realData for Device_{rdmTopologyElement.RdmModelElementId.ManufacturerId}/{rdmTopologyElement.RdmModelElementId.DeviceId}/{rdmTopologyElement.RdmModelElementId.SubDeviceIndex.GetValueOrDefault()} is null");
                return obj;
            }

            if (!(realData.Length >= 20 && realData.Length <= Marshal.SizeOf(typeof(GetDescriptionResponseFrame))))
            {
                Logger.Error($"given realData for Device_{rdmTopologyElement.RdmModelElementId.ManufacturerId}/{rdmTopologyElement.RdmModelElementId.DeviceId}/{rdmTopologyElement.RdmModelElementId.SubDeviceIndex.GetValueOrDefault()} has wrong Length ({realData.Length})");
                return obj;
            }

            var structure = Utility.ByteArrayToStructure<GetDescriptionResponseFrame>(realData);
            // The element is created before the enum checks, so the failure path below still
            // returns it, only without attributes. Its scheduler priority is the design-time
            // lookup entry for the parameter-description PID.
            obj = new RdmElement(DateTime.Now, string.Format("{0} ({1})", "PID_PARAMETER_DESCRIPTION", structure.PdId), rdmPortDevice.RdmControllerDevice.RdmManager.RdmModelManager.DesignTimeModel.LookupTable.GetEntry(RdmParameterId.ParameterDescription).DefaultSchedulerPriority, rdmTopologyElement.RdmRunTimeModel, rdmTopologyElement);
            // All four fields must hold defined enum values before any attribute is added, so the
            // element gets either the full attribute set or none.
            if (System.Enum.IsDefined(typeof(RdmAccessibilityClass), structure.AccessibilityType) && System.Enum.IsDefined(typeof(RdmSensorUnit), structure.RdmSensorUnit) && System.Enum.IsDefined(typeof(RdmSensorPrefix), structure.RdmSensorPrefix) && System.Enum.IsDefined(typeof(RdmDataType), structure.PdType))
            {
                var runTimeModel = rdmPortDevice.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel;
                obj.AddAttribute(new RdmPidAttribute("PdId", runTimeModel, obj, structure.PdId, DateTime.Now, false));
                obj.AddAttribute(new RdmLengthAttribute("PdSize", runTimeModel, obj, structure.PdSize, DateTime.Now, false));
                obj.AddAttribute(new RdmDataTypeAttribute("PdType", runTimeModel, obj, (RdmDataType)structure.PdType, DateTime.Now));
                obj.AddAttribute(new RdmAccessibilityClassAttribute("AccessibilityType", runTimeModel, obj, (RdmAccessibilityClass)structure.AccessibilityType, DateTime.Now));
                obj.AddAttribute(new RdmSensorUnitAttribute("RdmSensorUnit", runTimeModel, obj, (RdmSensorUnit)structure.RdmSensorUnit, DateTime.Now, false));
                obj.AddAttribute(new RdmSensorPrefixAttribute("RdmSensorPrefix", runTimeModel, obj, (RdmSensorPrefix)structure.RdmSensorPrefix, DateTime.Now, false));
                obj.AddAttribute(new RdmStringAttribute("PdDescription", runTimeModel, obj, Utility.CStringByteArrayToString(structure.PdDescription), DateTime.Now, false));
                // Min and max are added only as a pair, and only when GetMinMax found a numeric
                // data type with differing raw bounds.
                GetMinMax(structure, out var iMin, out var iMax);
                if (iMin != null && iMax != null)
                {
                    obj.AddAttribute(new RdmComparableAttribute("MinValue", rdmTopologyElement.RdmRunTimeModel, obj, iMin, DateTime.Now, false));
                    obj.AddAttribute(new RdmComparableAttribute("MaxValue", rdmTopologyElement.RdmRunTimeModel, obj, iMax, DateTime.Now, false));
                }

                return obj;
            }

            Logger.Error($"given realData for Device_{rdmTopologyElement.RdmModelElementId.ManufacturerId}/{rdmTopologyElement.RdmModelElementId.DeviceId}/{rdmTopologyElement.RdmModelElementId.SubDeviceIndex.GetValueOrDefault()} doesn't include valid definitions for required fields");
            return obj;
        }

        /// <summary>
        /// Splits a GET response payload into 9-byte status messages. Throws on a null frame and
        /// returns null for any other command class or when PDL is below 9 or not a multiple of 9.
        /// For example, PDL 27 gives three messages read from payload offsets 0, 9 and 18.
        /// </summary>
        public static RdmStatusMessage[] ParseRecordedMessagesPayloadBytes(RdmResponseFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            var frameMessageStruct = (RdmPacketHeader)frame.MessageStruct;
            if (frameMessageStruct.CommandClass != RdmCommandClass.GetCommandResponse)
            {
                return null;
            }

            if ((frameMessageStruct.PDL % 9 != 0) || (frameMessageStruct.PDL < 9))
            {
                return null;
            }

            var length = frameMessageStruct.PDL / 9;
            var list = new RdmStatusMessage[length];
            for (var i = 0; i < length; i++)
            {
                var bufferStatusMessage = Utility.SubArray(frame.PayloadBytes, i * 9, 9);
                list[i] = Utility.ByteArrayToStructure<RdmStatusMessage>(bufferStatusMessage);
            }

            return list;
        }

        /// <summary>
        /// Searches backwards for the last 0xAA byte that still has at least 16 bytes after it, so
        /// every match leaves 17 bytes from its position on. With a 20-byte buffer the search
        /// starts at index 3. iPosInArray stays -1 and false is returned for null, for buffers
        /// under 17 bytes, or when nothing matches.
        /// </summary>
        public static bool GetMuteCmdStartPosition(byte[] buffer, out int iPosInArray)
        {
            iPosInArray = -1;
            if (buffer == null || buffer.Length < 17)
            {
                return false;
            }

            for (var i = buffer.Length - 17; i >= 0; i--)
            {
                if (buffer[i] != 0xaa)
                {
                    continue;
                }

                iPosInArray = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies a full RdmDiscoveryResponseFrame's worth of bytes from the found position and
        /// converts them only after the six-byte unique-id checksum check passes. On failure the
        /// out frame is the default struct set at the start.
        /// </summary>
        public static bool TryGetDiscoveryResponseFrameFromBytes(byte[] buffer, out RdmDiscoveryResponseFrame discoveryFrame)
        {
            discoveryFrame = new RdmDiscoveryResponseFrame();
            if (!GetMuteCmdStartPosition(buffer, out var iPos))
            {
                return false;
            }

            var bufferDisPackage = new byte[Marshal.SizeOf(typeof(RdmDiscoveryResponseFrame))];
            Buffer.BlockCopy(buffer, iPos, bufferDisPackage, 0, bufferDisPackage.Length);
            if (!RdmChecksum.TryValidateUniqueIdCheckSum6Byte(bufferDisPackage))
            {
                return false;
            }

            discoveryFrame = Utility.ByteArrayToStructure<RdmDiscoveryResponseFrame>(bufferDisPackage);
            return true;
        }

        /// <summary>
        /// Decodes the description's 4-byte Minimum and Maximum into values of the parameter's data
        /// type, or leaves both null. Casts keep only the low bits, so for SignedWord a raw value
        /// of 0x0000FFFF becomes -1. A data type not handled in the switch throws.
        /// </summary>
        private static void GetMinMax(GetDescriptionResponseFrame dsc, out IComparable min, out IComparable max)
        {
            var type = (RdmDataType)dsc.PdType;
            min = max = null;

            uint uMin = Utility.ByteArrayToUInt32(dsc.Minimum, 0);
            uint uMax = Utility.ByteArrayToUInt32(dsc.Maximum, 0);

            // Equal raw bounds, such as both zero, mean no range, and both results stay null; the
            // non-numeric types below also leave them null.
            if (uMin != uMax)
            {
                switch (type)
                {
                    case RdmDataType.NotDefined:
                    case RdmDataType.BitField:
                    case RdmDataType.Ascii:
                        break;
                    case RdmDataType.UnsignedByte:
                        min = (byte)uMin;
                        max = (byte)uMax;
                        break;
                    case RdmDataType.SignedByte:
                        min = (sbyte)uMin;
                        max = (sbyte)uMax;
                        break;
                    case RdmDataType.UnsignedWord:
                        min = (ushort)uMin;
                        max = (ushort)uMax;
                        break;
                    case RdmDataType.SignedWord:
                        min = (short)uMin;
                        max = (short)uMax;
                        break;
                    case RdmDataType.UnsignedDword:
                        min = uMin;
                        max = uMax;
                        break;
                    case RdmDataType.SignedDword:
                        min = (int)uMin;
                        max = (int)uMax;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Ensures min is not greater than max by swapping; for example, UnsignedByte raw
            // bounds 10 and 5 end as min 5 and max 10. The comparison runs on the cast values:
            // SignedByte raw bounds 0x80 and 0x7F become -128 and 127, so no swap happens although
            // 0x80 is the larger raw value.
            if (min == null || min.CompareTo(max) <= 0)
            {
                return;
            }

            var tempMin = min;
            min = max;
            max = tempMin;
        }
    }
}
