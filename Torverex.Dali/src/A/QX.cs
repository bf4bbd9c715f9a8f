/*
 * Queues one KOY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class QX:BX
	{
		// Methods
		internal QX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new KOY(addressType, address));
		}
	}
}
