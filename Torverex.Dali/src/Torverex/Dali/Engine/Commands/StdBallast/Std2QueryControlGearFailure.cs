/*
 * Builds a standard-protocol query frame for one target with a constant opcode. It is sent at the
 * fourth priority level and expects an answer.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Indicates control gear failure
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2QueryControlGearFailure : DaliCommand
    {
        /// <summary>
        /// The fifth base argument is 1, as in the other Std2 classes, where the Std1 classes pass
        /// 0.
        /// </summary>
        public Std2QueryControlGearFailure(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0xAA;
        }
    }
}
