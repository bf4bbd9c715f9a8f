/*
 * Queues one EKY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class CP:BX
	{
		// Methods
		internal CP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new EKY(addressType, address));
		}
	}
}
