using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Program Short Address Command
    /// </summary>
    internal class Std1ProgramShortAddress : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1ProgramShortAddress"/> class.
        /// </summary>
        /// <param name="shortAddress">The short address.</param>
        public Std1ProgramShortAddress(byte shortAddress) : 
            base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xB7;
            // An input of 0xFF is sent unchanged, while any other value becomes (addr & 0x3F) << 1
            // | 1, so 5 gives 0x0B. Validation runs after encoding, so an input of 64 or more is
            // masked, then marked invalid.
            StdOpCode = (byte)(shortAddress == 0xFF ? 0xFF : ((shortAddress & 0x3F) << 1) | 0x01);

            //  Validate input parameters
            if (shortAddress >= 64 && shortAddress != 0xFF) { IsValid = false; }
        }

        #endregion
    }
}
