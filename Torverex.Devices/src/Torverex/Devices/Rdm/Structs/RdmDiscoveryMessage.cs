using System.Runtime.InteropServices;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// A DISC_UNIQUE_BRANCH reply from the preamble separator on (17 bytes): every byte of the
	/// unique id and of the checksum comes twice, once ORed with 0xAA and once ORed with 0x55.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmDiscoveryMessage : IRdmMessage
	{
		public byte PreambleSeparator;
		public byte ManufacturerId1MSBAA;
		public byte ManufacturerId1MSB55;
		public byte ManufacturerId0LSBAA;
		public byte ManufacturerId0LSB55;
		public byte DeviceId3MSBAA;
		public byte DeviceId3MSB55;
		public byte DeviceId2AA;
		public byte DeviceId255;
		public byte DeviceId1AA;
		public byte DeviceId155;
		public byte DeviceId0LSBAA;
		public byte DeviceId0LSB55;
		public byte Checksum1MSBAA;
		public byte Checksum1MSB55;
		public byte Checksum0MSBAA;
		public byte Checksum0MSB55;
	}

	/// <summary>
	/// Data received in answer to a discovery request that is no valid reply: several responders
	/// answered at once.
	/// </summary>
	internal sealed class RdmCollisionMessage : IRdmMessage
	{
		public RdmCollisionMessage(byte[] data)
		{
			Data = data ?? new byte[0];
		}

		public byte[] Data { get; }
	}

	/// <summary>
	/// Stands for a request that got no (usable) answer.
	/// </summary>
	internal sealed class RdmTimeoutMessage : IRdmMessage
	{
		public RdmTimeoutMessage(byte[] data)
		{
			Data = data ?? new byte[0];
		}

		public byte[] Data { get; }
	}
}
