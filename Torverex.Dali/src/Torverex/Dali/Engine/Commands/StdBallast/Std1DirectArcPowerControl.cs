using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Direct Arc Power Control Command
    /// </summary>
    internal class Std1DirectArcPowerControl : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1DirectArcPowerControl"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="arcValue">The arc value.</param>
        public Std1DirectArcPowerControl(DaliAddressType addressType, byte address, byte arcValue)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address);
            // The arc value goes into the opcode byte as it is, with no range check.
            // GetAddressByte is called without the third argument, unlike the step commands. The
            // command is not repeated and is sent at highest priority.
            StdOpCode = arcValue;
        }

        #endregion
    }
}
