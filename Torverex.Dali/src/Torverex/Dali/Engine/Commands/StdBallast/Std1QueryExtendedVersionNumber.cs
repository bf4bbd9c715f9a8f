using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Extended Version Number
    /// </summary>
    internal class Std1QueryExtendedVersionNumber : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryExtendedVersionNumber"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryExtendedVersionNumber(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0xFF queries the extended version number. Which device type it applies to
            // depends on an earlier enable-device-type command. One resend is allowed.
            StdOpCode = 0xFF;

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
