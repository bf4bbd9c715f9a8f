using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Content DTR2
    /// </summary>
    internal class Std1QueryContentDtr2 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryContentDtr2"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryContentDtr2(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x9D reads DTR2 back. IsUsingDtr ties the answer to the DTR state, so it must
            // follow the DTR2 write it verifies. One resend is allowed.
            StdOpCode = 0x9D;

            //  Allow retransmission
            ResendQueryCountDown = 1;

            //  Set answer from Dtr
            IsUsingDtr = true;
        }

        #endregion
    }
}
