using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Content DTR1
    /// </summary>
    internal class Std1QueryContentDtr1 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryContentDtr1"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryContentDtr1(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x9C reads DTR1 back. IsUsingDtr ties the answer to the DTR state, so it must
            // follow the write it checks. One resend is allowed.
            StdOpCode = 0x9C;

            //  Allow retransmission
            ResendQueryCountDown = 1;

            //  Set answer from Dtr
            IsUsingDtr = true;
        }

        #endregion
    }
}
