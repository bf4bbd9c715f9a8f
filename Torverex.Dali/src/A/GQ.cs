/*
 * Queues XSY with startAddress, QSY with addressHigh, then ZZY addressed Single to addressLow, in
 * that fixed order.
 */
namespace A
{
	internal sealed class GQ:BX
	{
		// Methods
		internal GQ(LH deviceAccessor, int commandNo, byte addressLow, byte addressHigh, byte startAddress)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XSY(startAddress));
			base.AddCommand(new QSY(addressHigh));
			base.AddCommand(new ZZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, addressLow));
		}
	}
}
