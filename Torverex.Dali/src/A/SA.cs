/*
 * Holds a protocol type, address type, address and a pattern tag, and compares two instances field
 * by field.
 */
namespace A
{
	internal sealed class SA
	{
		// Fields
		public readonly Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType ProtocolType;

		public readonly Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType AddressType;

		public readonly byte Address;

		/// <summary>
		/// Pattern is the only mutable field, so changing it after construction changes what Equals
		/// reports.
		/// </summary>
		public MA Pattern;
		// Methods
		public SA(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocol, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType type, byte address, MA pattern)
		{
			this.ProtocolType = protocol;
			this.AddressType = type;
			this.Address = address;
			this.Pattern = pattern;
		}

		/// <summary>
		/// Overloads rather than overrides object.Equals, so == and hashing containers still use
		/// reference identity; a null rhs throws NullReferenceException.
		/// </summary>
		public bool Equals(SA rhs)
		{
			if (this.Pattern != rhs.Pattern)
			{
				return false;
			}
			if (this.ProtocolType != rhs.ProtocolType)
			{
				return false;
			}
			if (this.AddressType != rhs.AddressType)
			{
				return false;
			}
			return this.Address == rhs.Address;
		}

		public enum MA
		{
			Same = 0,
			AddressDiffType = 1,
			AddressAndProtocolDiffer = 2,
			ProtocolDiffer = 3,
			AddressDiffer = 4,
			ProtocolAndAddressDiffer = 5
		}
	}
}
