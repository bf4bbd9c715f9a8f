using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Missing Short Address
    /// </summary>
    internal class Std1QueryMissingShortAddress : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryMissingShortAddress"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryMissingShortAddress(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithoutExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x96 uses QueryWithoutExceptAnswer, so a missing reply is itself a result.
            // ResendQueryCountDown = 0 means there is no retransmission, because a resend would
            // only repeat that silence.
            StdOpCode = 0x96;

            //  Allow (or not) retransmission
            ResendQueryCountDown = 0;
        }

        #endregion
    }
}
