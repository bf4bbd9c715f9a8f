using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Random Address M
    /// </summary>
    internal class Std1QueryRandomAddressM : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryRandomAddressM"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryRandomAddressM(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0xC3 returns the middle byte of the random address. It is a low-priority
            // query that may be resent once.
            StdOpCode = 0xC3;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
