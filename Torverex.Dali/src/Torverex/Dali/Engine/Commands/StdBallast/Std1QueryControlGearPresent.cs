using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Control Gear Present
    /// </summary>
    internal class Std1QueryControlGearPresent : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QueryControlGearPresent"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1QueryControlGearPresent(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x91 asks whether control gear is present. Unlike most of the queries here,
            // it does not set ResendQueryCountDown, so its value stays as the base class leaves
            // it.
            StdOpCode = 0x91;
        }

        #endregion
    }
}
