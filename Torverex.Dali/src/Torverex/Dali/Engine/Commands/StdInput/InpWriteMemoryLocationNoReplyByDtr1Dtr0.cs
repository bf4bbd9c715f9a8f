/*
 * Builds the same frame as InpWriteMemoryLocationByDtr1Dtr0, but with 0x21 in Data1 and queued in
 * Command mode instead of as a query.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	internal class InpWriteMemoryLocationNoReplyByDtr1Dtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="data">Zu schreibender Wert.</param>
		public InpWriteMemoryLocationNoReplyByDtr1Dtr0(byte data)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command,
						 false, CommandPriority.Priority2, 0, 24)
		{
			this.Data2 = 0xC1;
			this.Data1 = 0x21;
			// Data0 takes the caller's byte as is, with no check, so every value from 0 to 255
			// gets through.
			this.Data0 = data;
		}
	}
}
