using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Content DTR0
    /// </summary>
    internal class Std1QueryContentDtr0 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryContentDtr0"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryContentDtr0(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x98 reads DTR0 back from the device. IsUsingDtr marks that the answer
            // depends on DTR state. One resend is allowed through ResendQueryCountDown.
            StdOpCode = 0x98;

            //  Allow retransmission
            ResendQueryCountDown = 1;

            //  Set answer from Dtr
            IsUsingDtr = true;
        }

        #endregion
    }
}
