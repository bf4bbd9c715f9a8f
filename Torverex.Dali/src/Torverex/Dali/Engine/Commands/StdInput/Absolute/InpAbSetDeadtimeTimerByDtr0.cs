using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdInput.Absolute
{
    /// <summary>
    /// Set Deadtime Timer by DTR0 Command
    /// </summary>
    internal class InpAbSetDeadtimeTimerByDtr0 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InpAbSetDeadtimeTimerByDtr0"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="instanceAddress">The instance address.</param>
        public InpAbSetDeadtimeTimerByDtr0(DaliAddressType addressType, byte address, byte instanceAddress) :
            base(DaliProtocolType.DaliInput, QueryMode.Command, true, CommandPriority.Priority4, 0, 24)
        {
            //  Set command data
            InpAddressCode = GetAddressByte(addressType, address);
            // The instance byte is built as a 7-bit instance address, so the instance number is
            // always treated as an index. Unlike the ballast commands, GetAddressByte is called
            // here without the third argument. The command is sent repeatable at highest priority
            // in a 24-bit frame.
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // Opcode 0x11 makes the device copy DTR0 into its deadtime timer. DTR0 must already
            // hold the value, so a DTR0 write has to be sent before this command.
            InpOpCode = 0x11;
        }

        #endregion
    }
}
