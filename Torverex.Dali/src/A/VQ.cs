namespace A
{
	/// <summary>
	/// Encodes the query address as a control-gear byte and, only if that succeeds, queues XSY with
	/// it and then PZY.
	/// </summary>
	internal sealed class VQ:BX
	{
		// Methods
		internal VQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType queryAddressType, byte queryAddress)
			: base(deviceAccessor, commandNo, null)
		{
			byte queryAddressByte;
			// When DaliCommandBase.GetDaliAddress rejects the query address, nothing is queued and the sequence stays empty.
			if (DaliCommandBase.GetDaliAddress(queryAddressType, queryAddress, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard, out queryAddressByte))
			{
				base.AddCommand(new XSY(queryAddressByte));
				base.AddCommand(new PZY(addressType, address));
			}
		}
	}
}
