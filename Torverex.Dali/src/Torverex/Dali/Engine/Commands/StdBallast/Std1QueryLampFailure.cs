using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Lamp Failure
    /// </summary>
    internal class Std1QueryLampFailure : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryLampFailure"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryLampFailure(DaliAddressType addressType, byte address) 
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x92 queries lamp failure. It uses the same address encoding as the other
            // queries and allows one resend through ResendQueryCountDown.
            StdOpCode = 0x92;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
