using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Sets the device short address from DTR0 and runs at Priority2, above the Priority4 used by
	/// the instance settings.
	/// </summary>
	internal class InpSetShortAddressByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		public InpSetShortAddressByDtr0(DaliAddressType addressType, byte address)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true,
						 CommandPriority.Priority2 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			// The instance byte addresses all instances because a short address belongs to the
			// whole device.
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceBroadcast /* (N.B.) All instances. */, 0);
			this.InpOpCode = 20; // Siehe Spec. 9.12.19.
		}
	}
}
