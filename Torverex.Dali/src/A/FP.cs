/*
 * Queues one QYY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class FP:BX
	{
		// Methods
		internal FP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new QYY(addressType, address));
		}
	}
}
