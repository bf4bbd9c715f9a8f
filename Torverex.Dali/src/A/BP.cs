/*
 * Queues two commands, the second aimed at addressType and address, but only when the query
 * address converts; otherwise the sequence is left with no commands.
 */
namespace A
{
	internal sealed class BP:BX
	{
		// Methods
		internal BP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType queryAddressType, byte queryAddress)
			: base(deviceAccessor, commandNo, null)
		{
			byte queryAddressByte;
			// Conversion uses the Instance protocol type; SKY with the converted byte is queued
			// first, then KMY with the unconverted target address.
			if (DaliCommandBase.GetDaliAddress(queryAddressType, queryAddress, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.Instance, out queryAddressByte))
			{
				base.AddCommand(new SKY(queryAddressByte));
				base.AddCommand(new KMY(addressType, address));
			}
		}
	}
}
