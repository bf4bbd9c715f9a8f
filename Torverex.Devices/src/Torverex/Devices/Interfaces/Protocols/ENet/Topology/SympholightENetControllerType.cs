/*
 * Holds one Sympholight controller device type, built once in the static constructor from KAE.H
 * strings and the Sympholight name attribute descriptor.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Attributes;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
	using Torverex.Devices.Configuration;

	internal static class SympholightENetControllerType
	{
		public static string SympholightIdentifier;
		public static readonly SystemDeviceType Sympholight;

		static SympholightENetControllerType()
		{
			Sympholight = CreateType(A.KAE.H(57816), A.KAE.H(57839), A.KAE.H(46088));
		}

		public static bool IsSupportedType(SystemDeviceType type)
		{
			// Compares references, so only that exact instance counts as supported, not an
			// equal-valued copy.
			return ReferenceEquals(type, Sympholight);
		}

		private static SystemDeviceType CreateType(string name, string description, string typeId)
		{
			return new SystemDeviceType(typeId, null, name, null, description, false, null, AttributedElementType.SympholightNameAttributeDescriptor);
		}
	}
}
