using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Device Type
    /// </summary>
    internal class Std1QueryDeviceType : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryDeviceType"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryDeviceType(DaliAddressType addressType, byte address) 
            : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x99 queries the device type. ResendQueryCountDown = 1 lets the query be sent
            // once more if the first attempt gets no answer.
            StdOpCode = 0x99;       

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
