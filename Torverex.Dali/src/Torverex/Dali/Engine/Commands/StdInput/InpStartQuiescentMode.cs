using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Starts quiescent mode on the addressed device and runs at Priority2, not the Priority4 used
	/// by instance configuration.
	/// </summary>
	internal class InpStartQuiescentMode : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpStartQuiescentMode(DaliAddressType addressType, byte address)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			// Quiescent mode applies to the whole device, so the instance byte is set to all
			// instances and the instance number 0 has no effect.
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceBroadcast /* (N.B.) All instances. */, 0);
			this.InpOpCode = 29; // Siehe Spec. 9.12.31.
		}
	}
}
