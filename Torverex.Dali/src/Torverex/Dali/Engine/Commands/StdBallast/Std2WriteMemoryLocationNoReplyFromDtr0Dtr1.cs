using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2WriteMemoryLocationNoReplyFromDtr0Dtr1 : DaliCommand
    {
        /// <summary>
        /// This matches the plain memory write except for its address byte, its fifth base
        /// argument of 1, as in the other Std2 classes, and its mode: no reply comes, so it is
        /// sent as a plain command.
        /// </summary>
        public Std2WriteMemoryLocationNoReplyFromDtr0Dtr1(byte data)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority1, 1, 16)
        {
            // Address byte 0xC9 differs from the 0xC7 of the replying write. The data byte again
            // travels as the opcode.
            this.StdAddressCode = 0xC9;
            this.StdOpCode = data;
            this.IsUsingDtr = true;
        }
    }
}
