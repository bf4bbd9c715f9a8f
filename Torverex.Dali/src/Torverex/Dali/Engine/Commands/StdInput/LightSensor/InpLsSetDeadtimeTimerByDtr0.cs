using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.LightSensor
{
	/// <summary>
	/// Configuration write: sets the light sensor deadtime timer from DTR0, so DTR0 must hold the
	/// value first.
	/// </summary>
	internal class InpLsSetDeadtimeTimerByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		/// <param name="instanceAddress">Instanz-Adresse.</param>
		public InpLsSetDeadtimeTimerByDtr0(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 50 goes to one individual instance; read the value back with opcode 61.
			this.InpOpCode = 50; // Siehe Spec. 9.12.50
		}
	}
}
