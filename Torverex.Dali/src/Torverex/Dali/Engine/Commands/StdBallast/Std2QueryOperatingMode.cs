/*
 * Builds a standard-protocol query frame for one addressed target with a constant opcode, and the
 * engine is told to expect an answer.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Read operating mode (mandatory extension for b.ECG versions 2.0)
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2QueryOperatingMode : DaliCommand
    {
        public Std2QueryOperatingMode(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Differs from Std2QueryControlGearFailure only in this opcode byte. Unlike the
            // light-source query, it does not set IsUsingDtr.
            this.StdOpCode = 0x9E;
        }
    }
}
