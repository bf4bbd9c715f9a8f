using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Lamp Power On
    /// </summary>
    internal class Std1QueryLampPowerOn : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryLampPowerOn"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryLampPowerOn(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x93 asks whether the lamp is powered on. It is a low-priority query that may
            // be resent once if no answer comes back.
            StdOpCode = 0x93;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
