using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
	/// <summary>
	///	Models the actual standard DALI <B>Type-6</B> command <c>EnableCurrentProtector</c> (OpCode 32 - EXTCommand 225).
	/// </summary>
	internal class Std1Type6EnableCurrentProtector: DaliCommand
	{
		#region Constructors

		/// <summary>
		/// Type-6 extended command with the same priority flags as the other Type-6 commands.
		/// </summary>
		public Std1Type6EnableCurrentProtector(DaliAddressType addressType, byte address)
			: base(
			Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
			QueryMode.Command,
			false,
			CommandPriority.Priority5,
			0,
			16)
		{
			StdAddressCode = GetAddressByte(addressType, address, true);
			// Extended command 225 sits one below the disable command, which uses 226.
			StdOpCode = 0xE1;   // std 32 = opcode 225
		}

		#endregion // Constructors
	}
}
