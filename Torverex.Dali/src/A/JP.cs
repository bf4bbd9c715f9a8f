/*
 * Queues one PYY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class JP:BX
	{
		// Methods
		internal JP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new PYY(addressType, address));
		}
	}
}
