using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Initialize Command
    /// </summary>
    internal class Std1Initialise : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Initialise"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1Initialise(DaliAddressType addressType, byte address) :
            base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xA5;
            // The special address 0xA5 starts initialisation. The address type and address select
            // which devices respond, and they are encoded in the opcode byte instead of the
            // address byte.
            StdOpCode = GetInitialiseDeviceByte(addressType, address);
        }

        #endregion
    }
}
