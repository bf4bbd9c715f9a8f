/*
 * Queues one CKY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class TP:BX
	{
		// Methods
		internal TP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new CKY(addressType, address));
		}
	}
}
