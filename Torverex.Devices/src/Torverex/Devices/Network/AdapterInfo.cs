/*
 * Immutable snapshot of one network adapter: its name, MAC address, IPv4 address/mask pairs and
 * IPv6 addresses, plus the NetworkInterface it came from. Equality compares the name, the MAC and
 * both address lists element by element, and ignores the NetworkInterface object. NetworkInfo
 * relies on this to tell whether a rescan changed anything.
 */
namespace Torverex.Devices.Network
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;

	public sealed class AdapterInfo : IEquatable<AdapterInfo>
	{
		#region Fields
		private readonly NetworkInterface _networkInterface;
		private readonly string _name;
		private readonly PhysicalAddress _macAddress;
		private readonly IReadOnlyCollection<(IPAddress address, IPAddress mask)> _ipv4Addresses;
		private readonly IReadOnlyCollection<IPAddress> _ipv6Addresses;
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Every argument except networkInterface must be non-null, otherwise ArgumentNullException
		/// is thrown.
		/// </summary>
		public AdapterInfo(NetworkInterface networkInterface, string name, PhysicalAddress macAddress, IReadOnlyCollection<(IPAddress address, IPAddress mask)> ipv4Addresses,
						   IReadOnlyCollection<IPAddress> ipv6Addresses)
		{
			_networkInterface = networkInterface;
			_name = name ?? throw new ArgumentNullException(nameof(name));
			_macAddress = macAddress ?? throw new ArgumentNullException(nameof(macAddress));
			_ipv4Addresses = ipv4Addresses ?? throw new ArgumentNullException(nameof(ipv4Addresses));
			_ipv6Addresses = ipv6Addresses ?? throw new ArgumentNullException(nameof(ipv6Addresses));
		}
		#endregion

		public NetworkInterface NetworkInterface => _networkInterface;

		public string Name => _name;

		public PhysicalAddress MacAddress => _macAddress;

		public IReadOnlyCollection<(IPAddress address,
									IPAddress mask)> Ipv4Addresses => _ipv4Addresses;

		public IReadOnlyCollection<IPAddress> Ipv6Addresses => _ipv6Addresses;

		public bool Equals(AdapterInfo other)
		{
			if (other == null)
				return false;

			if (!Equals(Name, other.Name))
				return false;

			if (!Equals(MacAddress, other.MacAddress))
				return false;

			// SequenceEqual depends on order. The same two addresses listed in swapped order make
			// the adapters unequal, and each tuple compares address and mask with Equals.
			if (!Ipv4Addresses.SequenceEqual(other.Ipv4Addresses))
				return false;

			return Ipv6Addresses.SequenceEqual(other.Ipv6Addresses);
		}

		/// <summary>
		/// Returns false for null or for any object that is not an AdapterInfo.
		/// </summary>
		public override bool Equals(object obj) => Equals(obj as AdapterInfo);

		/// <summary>
		/// Folds the four members together by multiplying by 397 and XOR-ing. The unchecked block
		/// lets the products wrap on overflow instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Name != null ? Name.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (MacAddress != null ? MacAddress.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Ipv4Addresses != null ? Ipv4Addresses.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Ipv6Addresses != null ? Ipv6Addresses.GetHashCode() : 0);

				return hashCode;
			}
		}
	}
}
