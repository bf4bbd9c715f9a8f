using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Short Address
    /// </summary>
    internal class Std1QueryShortAddress : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryShortAddress"/> class.
        /// </summary>
        public Std1QueryShortAddress() : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xBB;
            // The special address 0xBB has a fixed zero opcode. The replying device is picked by
            // the earlier search address commands, not by an address passed here.
            StdOpCode = 0x00;
        }

        #endregion
    }
}
