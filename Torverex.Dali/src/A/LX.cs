/*
 * Queues one DFY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class LX:BX
	{
		// Methods
		internal LX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new DFY(addressType, address));
		}
	}
}
