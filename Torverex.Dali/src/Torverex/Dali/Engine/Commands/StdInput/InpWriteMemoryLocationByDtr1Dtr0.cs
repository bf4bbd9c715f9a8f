/*
 * Builds a DALI input-device frame that carries one data byte to write and is queued in
 * QueryWithExceptAnswer mode rather than as a plain command.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	internal class InpWriteMemoryLocationByDtr1Dtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="data">Zu schreibender Wert.</param>
		public InpWriteMemoryLocationByDtr1Dtr0(byte data)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer,
						 false, CommandPriority.Priority2, 0, 24)
		{
			this.Data2 = 0xC1;
			this.Data1 = 0x20;
			// Only Data0 depends on the caller. It takes any byte from 0 to 255 unchanged, while
			// Data2 and Data1 stay fixed.
			this.Data0 = data;
		}
	}
}
