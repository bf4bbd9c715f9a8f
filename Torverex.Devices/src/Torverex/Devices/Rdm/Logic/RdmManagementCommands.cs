/*
 * Builds RDM requests for one port and hands them to it. The sending methods create a command
 * object bound to the RdmPortDevice and clone a request from it with the target uid, payload,
 * sub-device and parameter id. Each request is wrapped in an OutputUniqueBranchPacket with two
 * numeric settings and passed to PerformOutputPacket, which makes it the port's only pending
 * request and sends it. On little-endian hosts the parameter id is byte-swapped before cloning.
 * FindMidPoint splits a uid range into two halves for the unique branch search.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// RdmManagementCommands.
    /// </summary>
    internal sealed class RdmManagementCommands
    {
        /// <summary>
        /// DiscMute.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        public static void DiscMute(RdmUniqueId uid, RdmPortDevice rdmDeviceController)
        {
            var command = new DiscMuteCommand(rdmDeviceController);
            // Clone takes the uid, payload, sub-device and parameter id in that order; mute gives
            // only the uid and 0 for the id.
            var request = command.Clone(uid, null, null, 0);
            // The packet's parameter id is read back from the cloned request, so it is whatever
            // the command filled in, not the 0 passed above.
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 3, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// DiscUnMute.
        /// </summary>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        public static void DiscUnMute(RdmPortDevice rdmDeviceController)
        {
            // Same flow as DiscMute, but with no target uid.
            var unMuteCommand = new DiscUnMuteCommand(rdmDeviceController);
            // No uid is given, so the target comes from the command itself.
            var request = unMuteCommand.Clone(null, null, null, 0);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 1, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// DiscUniqueBranch.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        public static void DiscUniqueBranch(RdmUniqueIdRange uid, RdmPortDevice rdmDeviceController)
        {
            var discCommand = new DiscUniqueBranchCommand(rdmDeviceController);
            // The payload is 12 bytes: the lower bound in bytes 0-5 and the upper bound in bytes
            // 6-11, each taken from the raw form of the uid.
            var param = new byte[12];
            // uidL
            Buffer.BlockCopy(ByteConversion.StructureToBytes(uid.Lower.ToRawUniqueId()), 0, param, 0, 6);
            // uidH
            Buffer.BlockCopy(ByteConversion.StructureToBytes(uid.Upper.ToRawUniqueId()), 0, param, 6, 6);
            var request = discCommand.Clone(null, param, null, 0);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 1, 150);
            // PerformOutputPacket replaces any packet already pending on the port, so a branch
            // probe sent mid-exchange ends that exchange's retries.
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericGetRoot.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="param">param.</param>
        public static void GenericGetRoot(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort param)
        {
            // On little-endian hosts the id is byte-swapped before it reaches Clone, so 0x00F0
            // becomes 0xF000; on big-endian hosts it is used as given.
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericGetRootCommand genericCommand = new GenericGetRootCommand(rdmDeviceController);
            // Root commands pass no sub-device.
            var request = genericCommand.Clone(uid, null, null, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSetUInt16.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="param1">param1.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="param2">param2.</param>
        public static void GenericSetUInt16(RdmUniqueId uid, ushort param1, RdmPortDevice rdmDeviceController, ushort param2)
        {
            // Only param2, the parameter id, gets the host-dependent swap; param1 becomes the
            // 2-byte payload.
            param2 = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param2) : param2;
            GenericSetUInt16Command genericUInt16Command = new GenericSetUInt16Command(rdmDeviceController);
            byte[] param1Bytes = new byte[2];
            // The payload takes these bytes in the reverse of the order GetBytes wrote them. If
            // GetBytes writes 0x1234 as {0x34,0x12}, the payload is {0x12,0x34}, on any host.
            ByteConversion.GetBytes(param1, param1Bytes, 2);
            // RDM use Motorola format
            var request = genericUInt16Command.Clone(uid, new[] { param1Bytes[1], param1Bytes[0] }, null, param2);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSetRoot.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="param">param.</param>
        public static void GenericSetRoot(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetRootCommand genericCommand = new GenericSetRootCommand(rdmDeviceController);
            var request = genericCommand.Clone(uid, null, null, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericGet.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="param">param.</param>
        public static void GenericGet(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericGetCommand genericCommand = new GenericGetCommand(rdmDeviceController);
            // The sub-device is passed without a swap, unlike the parameter id.
            var request = genericCommand.Clone(uid, null, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericGetWithData.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericGetWithData(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, byte[] data, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericGetWithDataCommand getCommand = new GenericGetWithDataCommand(rdmDeviceController);
            // The data array goes to Clone without being reordered.
            var request = getCommand.Clone(uid, data, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericGetUInt16.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="value">value.</param>
        /// <param name="param">param.</param>
        public static void GenericGetUInt16(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, ushort value, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericGetWithDataCommand getCommand = new GenericGetWithDataCommand(rdmDeviceController);
            byte[] valueBytes = new byte[2];
            // The value bytes keep the order GetBytes writes and, unlike in GenericSetUInt16, are
            // not reversed; the value travels as the payload of a get-with-data request.
            ByteConversion.GetBytes(value, valueBytes, 2);
            var request = getCommand.Clone(uid, valueBytes, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSetNoData.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="param">param.</param>
        public static void GenericSetNoData(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetNoDataCommand genericCommand = new GenericSetNoDataCommand(rdmDeviceController);
            // Sends a set with a null payload.
            var request = genericCommand.Clone(uid, null, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSet.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericSet(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, byte[] data, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetCommand setCommand = new GenericSetCommand(rdmDeviceController);
            var request = setCommand.Clone(uid, data, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSet.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericSet(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, ushort[] data, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetCommand setCommand = new GenericSetCommand(rdmDeviceController);
            // Two bytes per value, so three values give a 6-byte payload and an empty array gives
            // an empty one; data must not be null.
            byte[] buffer = new byte[2 * data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                byte[] curData = new byte[2];
                ByteConversion.GetBytes(data[i], curData, 2);
                // Each value's bytes are copied in GetBytes order to offset i*2.
                Array.Copy(curData, 0, buffer, i * 2, 2);
            }

            var request = setCommand.Clone(uid, buffer, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSet.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericSet(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, uint[] data, ushort param)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetCommand setCommand = new GenericSetCommand(rdmDeviceController);
            // Four bytes per value at offset i*4, so two values give 8 bytes.
            byte[] buffer = new byte[4 * data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                byte[] curData = new byte[4];
                ByteConversion.GetBytes(data[i], curData, 4);
                Array.Copy(curData, 0, buffer, i * 4, 4);
            }

            var request = setCommand.Clone(uid, buffer, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSetString.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        /// <param name="byteLimit">byteLimit.</param>
        public static void GenericSetString(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, string data, ushort param, int byteLimit)
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetCommand setCommand = new GenericSetCommand(rdmDeviceController);
            var dataBytes = ByteConversion.StringToByteArray(data);
            // A negative limit means the default of 32 bytes; a limit of 0 is kept and sends an
            // empty payload.
            if (byteLimit < 0)
            {
                byteLimit = 32;
            }

            // Longer byte arrays are cut to the limit, so 40 bytes with a limit of -1 become 32;
            // shorter ones are sent without padding.
            if (dataBytes.Length > byteLimit)
            {
                Array.Resize(ref dataBytes, byteLimit);
            }

            var request = setCommand.Clone(uid, dataBytes, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// GenericSetDateTime.
        /// </summary>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericSetDateTime(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, DateTime data, ushort param)
        {
            // Each DateTime part is narrowed into its field, and only Year keeps 16 bits.
            // Milliseconds and DateTime.Kind are dropped.
            RdmDateTime date = new RdmDateTime
            {
                Date = (byte)data.Day,
                Hour = (byte)data.Hour,
                Minute = (byte)data.Minute,
                Month = (byte)data.Month,
                Second = (byte)data.Second,
                Year = (ushort)data.Year
            };
            // param is not swapped here because the generic GenericSet swaps it, so it is swapped
            // exactly once.
            GenericSet(uid, rdmDeviceController, subdevice, date, param);
        }

        /// <summary>
        /// GenericSet.
        /// </summary>
        /// <typeparam name="T">T.</typeparam>
        /// <param name="uid">uid.</param>
        /// <param name="rdmDeviceController">rdmDeviceController.</param>
        /// <param name="subdevice">subdevice.</param>
        /// <param name="data">data.</param>
        /// <param name="param">param.</param>
        public static void GenericSet<T>(RdmUniqueId uid, RdmPortDevice rdmDeviceController, ushort subdevice, T data, ushort param) where T : struct
        {
            param = Torverex.Devices.Rdm.Logic.RdmEndian.IsLittleEndian == true ? Torverex.Devices.Rdm.Logic.RdmEndian.SwapUInt16(param) : param;
            GenericSetCommand setCommand = new GenericSetCommand(rdmDeviceController);
            // The payload is the struct as ByteConversion.StructureToBytes lays it out.
            var dataBytes = ByteConversion.StructureToBytes(data);
            var request = setCommand.Clone(uid, dataBytes, subdevice, param);
            var outputUniquePacket = new OutputUniqueBranchPacket(request, rdmDeviceController, request.RequestStruct.ParameterId, 5, 500);
            rdmDeviceController.PerformOutputPacket(outputUniquePacket);
        }

        /// <summary>
        /// FindMidPoint.
        /// </summary>
        /// <param name="range">range.</param>
        /// <returns>UidBound[][].</returns>
        public static UniqueBranchDiscovery.UidBound[][] FindMidPoint(UniqueBranchDiscovery.UidBound[] range)
        {
            // range needs at least two entries: index 0 is the lower bound and index 1 the upper;
            // any later entries are ignored.
            var lowerArr = range[0].RawUid;
            var upperArr = range[1].RawUid;

            // Both bounds are read as 64-bit integers from their raw arrays, and the arithmetic
            // below works on those numbers.
            long lower = ByteConversion.ToInt64(lowerArr, 0);
            long upper = ByteConversion.ToInt64(upperArr, 0);

            // The bit 0x8000_00000000 is masked off both operands and the remainders are averaged.
            // Each operand that had the bit set adds back half of its weight, which gives
            // floor((lower + upper) / 2). For lower 0 and upper 0xFFFF_FFFFFFFF: (0 +
            // 0x7FFF_FFFFFFFF) / 2 = 0x3FFF_FFFFFFFF, plus 0x4000_00000000, gives 0x7FFF_FFFFFFFF.
            var mid = (((lower & 0x7FFF_FFFFFFFF) + (upper & 0x7FFF_FFFFFFFF))
                       / 2
                       + (((upper & 0x8000_00000000) == 0x8000_00000000) ? 0x4000_00000000 : 0)
                       + (((lower & 0x8000_00000000) == 0x8000_00000000) ? 0x4000_00000000 : 0));

            var midLower = new byte[6];
            var midUpper = new byte[6];

            // The first half ends at mid and the second starts at mid+1, so the halves do not
            // overlap: 4..9 splits into 4..6 and 7..9, while 5..5 gives 5..5 and 6..5.
            ByteConversion.GetBytes(mid, midLower, 6);
            ByteConversion.GetBytes(mid + 1, midUpper, 6);
            // The outer bounds are built from the original raw uids and the inner bounds from the
            // two mid arrays.
            return new[] { new[] { new UniqueBranchDiscovery.UidBound(range[0].RawUid), new UniqueBranchDiscovery.UidBound(midLower) }, new[] { new UniqueBranchDiscovery.UidBound(midUpper), new UniqueBranchDiscovery.UidBound(range[1].RawUid) } };
        }
    }
}
