/*
 * Queues one QVY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class YP:BX
	{
		// Methods
		internal YP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new QVY(addressType, address));
		}
	}
}
