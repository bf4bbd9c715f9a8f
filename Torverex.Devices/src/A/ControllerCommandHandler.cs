/*
 * Builds device commands for a port and queues them. Each public method wraps the port device in a
 * command object and gets a request back from its H. It passes the target unique id, optional data
 * bytes, optional parameter id and sub-device. It then gives that request to the port's
 * RequestQueue inside an RdmRequestItem. The item takes its parameter id from the request's own
 * struct and a retry count set by each method. SplitRange separately halves a unique-id range held
 * in a two-element array.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Structs.CommandClass;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal sealed class ControllerCommandHandler
	{
		private static int counter;

		// Creating public methods

		public static void SendDiscoveryMute(RdmUniqueId uniqueId, PortDevice portDevice)
		{
			// Mute targets one unique id, with no data, parameter id or sub-device, and its item
			// allows three retries.
			var command = new HFA(portDevice);
			var request = command.H(uniqueId, null, null, 0);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 3));
		}

		public static void SendDiscoveryUnmuteAll(PortDevice portDevice)
		{
			// Unmute-all passes no unique id, data, parameter id or sub-device, and allows one
			// retry, as does the unique-branch request below.
			var command = new BFA(portDevice);
			var request = command.H(null, null, null, 0);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 1));
		}

		public static void SendDiscoveryUniqueBranch(TXA range, PortDevice portDevice)
		{
			var command = new EFA(portDevice);
			// Twelve bytes hold the range: the first six bytes converted from the lower id go at
			// offset 0, and the first six from the upper id at offset 6.
			var data = new byte[12];

			Buffer.BlockCopy(MYA.H(range.Lower.ToRawUniqueId()), 0, data, 0, 6);
			Buffer.BlockCopy(MYA.H(range.Upper.ToRawUniqueId()), 0, data, 6, 6);

			var request = command.H(null, data, null, 0);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 1));
		}

		public static void RequestSupportedParameters(RdmUniqueId uniqueId, PortDevice portDevice, ushort subDevice)
		{
			// On little-endian hosts the sub-device is byte-swapped so its high byte comes first
			// in memory, e.g. 0x0001 becomes 0x0100. Every method here that takes a sub-device
			// swaps it exactly once.
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new AFA(portDevice);
			var request = command.H(uniqueId, null, null, subDevice);
			// Queries, Execute and the array and byte[] Set overloads queue with five retries, and
			// the string and generic Set with three.
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void RequestParameterDescription(RdmUniqueId uniqueId, ushort parameterId, PortDevice portDevice, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new OKA(portDevice);
			var bytes = new byte[2];
			MYA.H(parameterId, bytes, 2);
			// The two bytes built for the parameter id go out as request data in reversed order,
			// bytes[1] then bytes[0], while the parameter argument itself stays null.
			var request = command.H(uniqueId, new[] {bytes[1], bytes[0]}, null, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void RequestDeviceInfo(RdmUniqueId uniqueId, PortDevice portDevice, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new JKA(portDevice);
			var request = command.H(uniqueId, null, null, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Get(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new ZKA(portDevice);
			var request = command.H(uniqueId, null, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Get(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, byte[] data, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new LKA(portDevice);
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Get(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, ushort value, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;

			var command = new LKA(portDevice);
			var data = new byte[2];
			// The single value becomes a two-byte data block, built the same way as each element
			// in the ushort[] Set.
			MYA.H(value, data, 2);
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Execute(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new PKA(portDevice);
			var request = command.H(uniqueId, null, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Set(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, byte[] data, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new RKA(portDevice);
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Set(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, ushort[] values, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;

			var command = new RKA(portDevice);
			// Values are packed back to back, two bytes each: three values give six bytes, with
			// value i at offset 2*i. An empty array gives empty data, and a null array throws
			// NullReferenceException.
			var data = new byte[2*values.Length];
			for (var index = 0; index < values.Length; index++)
			{
				var bytes = new byte[2];
				MYA.H(values[index], bytes, 2);
				Array.Copy(bytes, 0, data, index*2, 2);
			}
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Set(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, uint[] values, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;

			var command = new RKA(portDevice);
			// Same packing with four bytes per value, so value i starts at offset 4*i.
			var data = new byte[4*values.Length];
			for (var index = 0; index < values.Length; index++)
			{
				var bytes = new byte[4];
				MYA.H(values[index], bytes, 4);
				Array.Copy(bytes, 0, data, index*4, 4);
			}
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 5));
		}

		public static void Set(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, string value, ushort subDevice)
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new RKA(portDevice);
			var data = MYA.H(value);
			// Data longer than 32 bytes is cut to its first 32, e.g. 40 bytes become 32; shorter
			// data is sent unchanged.
			if (data.Length > 32)
				Array.Resize(ref data, 32);
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 3));
		}

		public static void Set(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, DateTime value, ushort subDevice)
		{
			// Only day, hour, minute, month, second and year are copied, each narrowed by a cast,
			// so sub-second parts and the DateTime kind are dropped.
			var dateTime = new JXA
			{
				E = (byte) value.Day,
				I = (byte) value.Hour,
				K = (byte) value.Minute,
				dn = (byte) value.Month,
				F = (byte) value.Second,
				H = (ushort) value.Year
			};
			// No swap here, because this call resolves to the generic Set, which swaps the
			// sub-device; swapping in both places would cancel out.
			Set(uniqueId, portDevice, parameterId, dateTime, subDevice);
		}

		public static void Set<T>(RdmUniqueId uniqueId, PortDevice portDevice, ushort parameterId, T value, ushort subDevice) where T : struct
		{
			subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDevice) : subDevice;
			var command = new RKA(portDevice);
			// Whatever MYA.H returns for the struct becomes the data, with no 32-byte cap unlike
			// the string overload.
			var data = MYA.H(value);
			var request = command.H(uniqueId, data, parameterId, subDevice);
			portDevice.RequestQueue.H(new RdmRequestItem(request, portDevice, request.RequestStruct.dg, 3));
		}

		public static RXA.LXA[][] SplitRange(RXA.LXA[] range)
		{
			// Get the mid value in mac address format
			var lower = MYA.H(range[0].bqu, 0);
			var upper = MYA.H(range[1].bqu, 0);
			// Averages the low 47 bits of both bounds and adds 0x400000000000 for each bound with
			// bit 47 set, which gives floor((lower + upper) / 2) for 48-bit values. Example: lower
			// 0 and upper 0xFFFFFFFFFFFF give 0x3FFFFFFFFFFF + 0x400000000000 = 0x7FFFFFFFFFFF.
			var middle = ((lower & 0x7FFFFFFFFFFF) + (upper & 0x7FFFFFFFFFFF))/2 +
			             ((upper & 0x800000000000) != 0 ? 0x400000000000 : 0) +
			             ((lower & 0x800000000000) != 0 ? 0x400000000000 : 0);

			// Prepare half lower
			var lowerEnd = new byte[6];
			var upperStart = new byte[6];
			// The lower half ends at middle and the upper half starts at middle + 1, so in the
			// example the halves are 0..0x7FFFFFFFFFFF and 0x800000000000..0xFFFFFFFFFFFF.
			MYA.H(middle, lowerEnd, 6);
			MYA.H(middle + 1, upperStart, 6);

			// Only range[0] and range[1] are read, so the array needs at least two elements, and
			// the outer bounds keep their original bqu values.
			return new[]
			{
				new[] {new RXA.LXA(range[0].bqu), new RXA.LXA(lowerEnd)},
				new[] {new RXA.LXA(upperStart), new RXA.LXA(range[1].bqu)}
			};
		}
	}
}
