using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Fade Time Fade Rate
    /// </summary>
    internal class Std1QueryFadeTimeFadeRate : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryFadeTimeFadeRate"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryFadeTimeFadeRate(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0xA5 queries the fade time and fade rate. The answer is a single byte, and
            // ResendQueryCountDown = 1 allows one retransmission of the query.
            StdOpCode = 0xA5;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
