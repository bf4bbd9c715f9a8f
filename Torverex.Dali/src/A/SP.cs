/*
 * Queues four broadcast commands, each with byte.MaxValue as the address: DMY, GVY, MNY with an
 * extra 0, then SNY, in that order.
 */
namespace A
{
	internal sealed class SP:BX
	{
		// Methods
		internal SP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new DMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new GVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new MNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
			base.AddCommand(new SNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
