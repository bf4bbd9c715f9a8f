using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Ends quiescent mode on the addressed device; it pairs with InpStartQuiescentMode and uses
	/// the same priority and instance scope.
	/// </summary>
	internal class InpStopQuiescentMode : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		public InpStopQuiescentMode(DaliAddressType addressType, byte address)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			// The instance byte addresses all instances so the whole device leaves quiescent mode,
			// matching the start command.
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceBroadcast /* (N.B.) All instances. */, 0);
			this.InpOpCode = 30; // Siehe Spec. 9.12.32
		}
	}
}
