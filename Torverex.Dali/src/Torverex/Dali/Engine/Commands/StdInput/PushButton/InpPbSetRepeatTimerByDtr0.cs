using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.PushButton
{
	/// <summary>
	/// Configuration write: sets the repeat timer from DTR0, so DTR0 must hold the value first.
	/// </summary>
	internal class InpPbSetRepeatTimerByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		/// <param name="instanceAddress">Instanz-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpPbSetRepeatTimerByDtr0(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true, CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 2 goes to one individual instance only; the timer value itself is not part of
			// this frame.
			this.InpOpCode = 2; // Siehe Spec. 9.12.2
		}
	}
}
