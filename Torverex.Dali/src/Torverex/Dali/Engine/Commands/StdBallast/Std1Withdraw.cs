/*
 * Builds a fixed standard-protocol command frame with no parameters, so every instance carries the
 * same address and opcode bytes.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Terminate the initialization state
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Withdraw : DaliCommand
    {
        public Std1Withdraw()
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority1, 0, 16)
        {
            // Uses a fixed address byte rather than GetAddressByte, since no target is passed in.
            this.StdAddressCode = 0xAB;
            this.StdOpCode = 0x00;
        }
    }
}
