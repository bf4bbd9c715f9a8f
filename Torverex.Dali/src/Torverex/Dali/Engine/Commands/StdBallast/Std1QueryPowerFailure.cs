using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Power Failure
    /// </summary>
    internal class Std1QueryPowerFailure : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryPowerFailure"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryPowerFailure(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x9B queries the power failure flag. It is a low-priority query that may be
            // resent once if no answer comes back.
            StdOpCode = 0x9B;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
