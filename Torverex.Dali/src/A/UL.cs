/*
 * Queues GVY, MNY with an extra 0, then SNY, all broadcast to byte.MaxValue; this matches SP
 * without its leading DMY.
 */
namespace A
{
	internal sealed class UL:BX
	{
		// Methods
		internal UL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new GVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new MNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
			base.AddCommand(new SNY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
