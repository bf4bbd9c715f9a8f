using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
	/// <summary>
	///	Models the actual standard DALI command <c>TERMINATE</c> (OpCode 00).
	/// </summary>
	internal class Std1Terminate: DaliCommand
	{
		#region Constructors

		/// <summary>
		///	Initializes a new instance of the <see cref="Std1Terminate"/> class.
		/// </summary>
		public Std1Terminate()
			: base(
				Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
				QueryMode.Command,
				false,
				CommandPriority.Priority2, // viene mandato in priorità per evitare attese di reply dai dispositivi
				0,
				16)
		{
			// A fixed address byte with opcode 0, so this command never depends on a device
			// address.
			StdAddressCode = 161;	// 0000 0000  /  1010 0001  /  $a1
			StdOpCode = 0;
		}

		#endregion // Constructors
	}
}
