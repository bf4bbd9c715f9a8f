/*
 * Queues KNY with the converted query address, then YBY for addressType and address; if the query
 * address does not convert, the sequence stays empty.
 */
namespace A
{
	internal sealed class RL:BX
	{
		// Methods
		internal RL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType queryAddressType, byte queryAddress)
			: base(deviceAccessor, commandNo, null)
		{
			byte queryAddressByte;
			// Conversion here uses the DaliInput protocol type.
			if (DaliCommandBase.GetDaliAddress(queryAddressType, queryAddress, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, out queryAddressByte))
			{
				base.AddCommand(new KNY(queryAddressByte));
				base.AddCommand(new YBY(addressType, address));
			}
		}
	}
}
