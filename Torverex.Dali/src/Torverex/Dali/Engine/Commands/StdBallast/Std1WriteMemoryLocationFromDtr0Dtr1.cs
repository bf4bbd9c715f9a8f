/*
 * Builds a standard-protocol query frame: a fixed address byte followed by a caller-supplied data
 * byte, with an answer expected.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1WriteMemoryLocationFromDtr0Dtr1 : DaliCommand
    {
        public Std1WriteMemoryLocationFromDtr0Dtr1(byte data)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority1, 0, 16)
        {
            this.StdAddressCode = 0xC7;
            // Any byte from 0 to 255 is accepted unchecked as the second frame byte.
            this.StdOpCode = data;
            this.IsUsingDtr = true;
        }
    }
}
