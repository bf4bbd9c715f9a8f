/*
 * Queues a single YMY addressed to broadcast with byte.MaxValue as the address.
 */
namespace A
{
	internal sealed class OP:BX
	{
		// Methods
		internal OP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
