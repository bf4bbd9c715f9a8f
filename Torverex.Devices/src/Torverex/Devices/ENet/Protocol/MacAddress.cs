using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// MAC address as ENet messages carry it: six bytes in transmission order.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MacAddress : IEquatable<MacAddress>
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] Address;

		/// <summary>
		/// A null address gives 00:00:00:00:00:00; longer addresses are cut to six bytes.
		/// </summary>
		public MacAddress(PhysicalAddress address)
			: this(address?.GetAddressBytes())
		{
		}

		public MacAddress(byte[] address)
		{
			Address = new byte[6];
			if (address != null)
				Array.Copy(address, Address, Math.Min(6, address.Length));
		}

		public PhysicalAddress PhysicalAddress => new PhysicalAddress(Address ?? new byte[6]);

		public bool Equals(MacAddress other)
		{
			var a = Address ?? new byte[6];
			var b = other.Address ?? new byte[6];
			return a.AsSpan().SequenceEqual(b);
		}

		public override bool Equals(object obj) => obj is MacAddress other && Equals(other);

		public override int GetHashCode() => PhysicalAddress.GetHashCode();

		public override string ToString() => PhysicalAddress.ToString();
	}
}
