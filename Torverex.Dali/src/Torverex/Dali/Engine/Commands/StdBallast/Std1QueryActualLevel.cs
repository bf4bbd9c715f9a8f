using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Actual Level
    /// </summary>
    internal class Std1QueryActualLevel : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryActualLevel"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryActualLevel(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0xA0 queries the actual level. ResendQueryCountDown = 1 permits one
            // retransmission of the query if no answer comes back.
            StdOpCode = 0xA0;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
