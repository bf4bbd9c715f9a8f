/*
 * Builds a query frame with a fixed address byte and a second byte that encodes the short address
 * to check.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Check whether SearchAddr equals the short address
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1VerifyShortAddress : DaliCommand
    {
        public Std1VerifyShortAddress(byte shortAddress)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority1, 0, 16)
        {
            this.StdAddressCode = 0xB9;
            // Keeps the low six bits, shifts them left one place and sets bit 0. For example,
            // address 5 gives 0x0B.
            this.StdOpCode = (byte)((shortAddress & 0x3f) << 1 | 0x01);

            // The mask would turn 64 into address 0, so values of 64 and up are flagged as invalid
            // instead.
            if (shortAddress >= 64)
            {
                this.IsValid = false;
            }
        }
    }
}
