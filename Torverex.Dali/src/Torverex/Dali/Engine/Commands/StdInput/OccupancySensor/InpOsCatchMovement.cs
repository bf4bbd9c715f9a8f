using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.OccupancySensor
{
	/// <summary>
	/// Plain command that sets movement catching on an occupancy instance; it needs no DTR value
	/// and the base flag is false.
	/// </summary>
	internal class InpOsCatchMovement : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		/// <param name="instanceAddress">Instanz-Adresse.</param>
		public InpOsCatchMovement(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, false,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 32 acts on one individual instance; query the result with InpOsQueryCatching.
			this.InpOpCode = 32; // Siehe Spec. 9.12.32
		}
	}
}
