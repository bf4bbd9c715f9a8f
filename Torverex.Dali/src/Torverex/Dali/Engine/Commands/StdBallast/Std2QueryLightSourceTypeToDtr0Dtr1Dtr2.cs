using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// This command is used to determine the type of the attached light source when using colour control devices and sets a flag that can be queried via "Query Status"
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2QueryLightSourceTypeToDtr0Dtr1Dtr2 : DaliCommand
    {
        /// <summary>
        /// The DTR flag is set because the result lands in DTR0, DTR1 and DTR2. Those registers
        /// must be read afterwards rather than taken from the direct reply.
        /// </summary>
        public Std2QueryLightSourceTypeToDtr0Dtr1Dtr2(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0x9F;
            // Without this flag, the engine's DTR handling would not treat the DTR registers as
            // touched by this command.
            this.IsUsingDtr = true;
        }
    }
}
