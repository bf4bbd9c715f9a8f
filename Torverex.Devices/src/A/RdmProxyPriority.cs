/*
 * Answers whether a parameter id is prioritized for one exact device, matched on manufacturer id,
 * model id and software version against a static table that holds one entry.
 */
using System.Collections.Generic;
using Torverex.Devices.Rdm.Model;

namespace A
{
	internal sealed class RdmProxyPriority
	{
		private static readonly Dictionary<PYA, HashSet<ushort>> parameterIdsByDevice;

		static RdmProxyPriority()
		{
			parameterIdsByDevice = new Dictionary<PYA, HashSet<ushort>>
			{
				{
					new PYA {H = 0x4F4C, E = 0x3B, kc = 0x01000000}, new HashSet<ushort> {0x104}
				}
			};
		}

		public static bool IsPrioritized(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId, ushort parameterId)
		{
			HashSet<ushort> parameterIds;
			var key = new PYA {H = manufacturerId, E = deviceModelId, kc = softwareVersionId};
			// False unless both the device key is found and its set contains the parameter id.
			return parameterIdsByDevice.TryGetValue(key, out parameterIds) && parameterIds.Contains(parameterId);
		}
	}
}
