/*
 * Queues KNY with startAddress, YNY with addressHigh, then XVY addressed Single to addressLow; the
 * queue order differs from the parameter order.
 */
namespace A
{
	internal sealed class GL:BX
	{
		// Methods
		internal GL(LH deviceAccessor, int commandNo, byte addressLow, byte addressHigh, byte startAddress)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new KNY(startAddress));
			base.AddCommand(new YNY(addressHigh));
			base.AddCommand(new XVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, addressLow));
		}
	}
}
