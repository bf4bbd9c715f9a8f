using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.LightSensor
{
	/// <summary>
	/// Query for one instance that expects a reply and reads the minimum hysteresis of a light
	/// sensor instance.
	/// </summary>
	internal class InpLsQueryHysteresisMin : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		/// <param name="instanceAddress">Instanz-Adresse.</param>
		public InpLsQueryHysteresisMin(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer, false,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 60 reads the value written with opcode 51, so the two must stay paired.
			this.InpOpCode = 60; // Siehe Spec. 9.12.60
		}
	}
}
