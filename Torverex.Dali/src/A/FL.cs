/*
 * Queues YNY with instanceEnableState, KNY with instanceGroupType, then KBY for the short address
 * and instance.
 */
namespace A
{
	internal sealed class FL:BX
	{
		// Methods
		internal FL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType shortAddressType, byte shortAddress, byte instance, byte instanceEnableState, byte instanceGroupType)
			: base(deviceAccessor, commandNo, null)
		{
			// An instance above 127, such as 128, returns before anything is queued, leaving the
			// sequence empty.
			if (instance > 127)
			{
				return;
			}
			base.AddCommand(new YNY(instanceEnableState));
			base.AddCommand(new KNY(instanceGroupType));
			base.AddCommand(new KBY(shortAddressType, shortAddress, instance));
		}
	}
}
