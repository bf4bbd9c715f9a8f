using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Compare Command
    /// </summary>
    internal class Std1Compare : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Compare"/> class.
        /// </summary>
        public Std1Compare()
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xA9;
            // The special address 0xA9 carries no device address and its opcode byte is fixed at
            // zero. Devices answer in QueryWithExceptAnswer mode, and more than one device may
            // reply at once.
            StdOpCode = 0x00;
        }

        #endregion
    }
}
