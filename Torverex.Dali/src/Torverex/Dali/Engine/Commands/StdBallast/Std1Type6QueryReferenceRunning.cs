using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
	/// <summary>
	///	Models the actual standard DALI <B>Type-6</B> command <c>QueryReferenceRunning</c> (OpCode 32 - EXTCommand 249).
	/// </summary>
	internal class Std1Type6QueryReferenceRunning: DaliCommand
	{
		#region Constructors

		/// <summary>
		///	Initializes a new instance of the <see cref="Std1Type6QueryReferenceRunning"/> class.
		/// </summary>
		public Std1Type6QueryReferenceRunning(DaliAddressType addressType, byte address)
			: base(
			Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
			QueryMode.QueryWithExceptAnswer,
			false,
			CommandPriority.Priority5,
			0,
			16)
		{
			// Same address encoding as the other Type-6 queries.
			StdAddressCode = GetAddressByte(addressType, address, true);
			// Extended number 249 in hex, one below the reference measurement failed query at 250.
			StdOpCode = 0xF9;      // std 32 = opcode 249
		}

		#endregion // Constructors
	}
}
