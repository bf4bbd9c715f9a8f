using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
	/// <summary>
	///	Models the actual standard DALI <B>Type-6</B> command <c>QueryExtendedVersionNumber</c> (OpCode 32 - EXTCommand 255).
	/// </summary>
	internal class Std1Type6QueryExtendedVersionNumber: DaliCommand
	{
		#region Constructors

		/// <summary>
		///	Initializes a new instance of the <see cref="Std1Type6QueryExtendedVersionNumber"/> class.
		/// </summary>
		public Std1Type6QueryExtendedVersionNumber(DaliAddressType addressType, byte address)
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
			// Opcode 255 is also used by the Type-8 version query, so the bytes alone do not tell
			// the two apart.
			StdOpCode = 0xFF;      // std 32 = opcode 255
		}

		#endregion // Constructors
	}
}
