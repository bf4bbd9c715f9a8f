/*
 * Queues a single DMY addressed to broadcast with byte.MaxValue as the address.
 */
namespace A
{
	internal sealed class ZP:BX
	{
		// Methods
		internal ZP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new DMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
