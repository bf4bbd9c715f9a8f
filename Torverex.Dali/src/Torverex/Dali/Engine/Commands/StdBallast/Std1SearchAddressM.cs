using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI command <c>SEARCHADDRM</c> (OpCode 179).
    /// </summary>
    internal class Std1SearchAddressM: DaliCommand
    {
        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref="Std1SearchAddressM"/> class.
        /// </summary>
        /// <param name="data">Byte data value to use in calculating the OpCode action for the long address search.</param>
        public Std1SearchAddressM(byte data)
            : base(
                Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
                QueryMode.Command,
                false,
                CommandPriority.Priority2,
                0,
                16)
        {
            // The address byte is a fixed value rather than a device address, so this command goes
            // to every control gear on the bus and the caller's data travels in the second byte.
            StdAddressCode = 179;	// 0000 0000  /  1011 0011  /  $b3;
            // The caller's byte is sent as is in the opcode slot, so any value 0 to 255 is passed
            // through unchanged.
            StdOpCode = data;
        }

        #endregion // Constructors
    }
}
