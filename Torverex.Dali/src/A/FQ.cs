/*
 * Queues ASY with deviceType cast to its byte value, followed by FOY for the given address type
 * and address.
 */
namespace A
{
	internal sealed class FQ:BX
	{
		// Methods
		internal FQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, Torverex.Dali.Engine.DaliRealBallastDeviceType deviceType)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new ASY((byte)deviceType));
			base.AddCommand(new FOY(addressType, address));
		}
	}
}
