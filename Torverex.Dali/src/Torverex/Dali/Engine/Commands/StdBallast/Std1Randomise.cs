using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Randomize Command
    /// </summary>
    internal class Std1Randomise : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Randomise"/> class.
        /// </summary>
        public Std1Randomise() :
            base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xA7;
            // The special address 0xA7 has a fixed zero opcode. The command is marked repeatable,
            // and the engine waits 100 ms after sending it before the next frame.
            StdOpCode = 0x00;

            //  Specific tuning
            AfterSentWaitTimeInMs = 100;
        }

        #endregion
    }
}
