using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// IPv4 address as ENet messages carry it: four bytes in network order, read into
	/// <see cref="Address"/> as IPAddress.Address does (first byte lowest).
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct IpAddress : IEquatable<IpAddress>, Torverex.Contracts.Internal.IIpAddress
	{
		public uint Address;

		public IpAddress(uint address)
		{
			Address = address;
		}

		/// <summary>
		/// A null or non-IPv4 address gives 0.0.0.0.
		/// </summary>
		public IpAddress(IPAddress address)
		{
			Address = address != null && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
				? BitConverter.ToUInt32(address.GetAddressBytes(), 0)
				: 0;
		}

		public IPAddress ManagedAddress => new IPAddress(Address);

		uint Torverex.Contracts.Internal.IIpAddress.Address => Address;

		public static explicit operator IpAddress(IPAddress address) => new IpAddress(address);

		public bool Equals(IpAddress other) => Address == other.Address;

		public override bool Equals(object obj) => obj is IpAddress other && Equals(other);

		public override int GetHashCode() => (int)Address;

		public override string ToString() => ManagedAddress.ToString();
	}
}
