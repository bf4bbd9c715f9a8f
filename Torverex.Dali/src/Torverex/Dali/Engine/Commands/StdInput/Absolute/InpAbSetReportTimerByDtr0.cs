using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdInput.Absolute
{
    /// <summary>
    /// Set Report Timer by DTR0 Command
    /// </summary>
    internal class InpAbSetReportTimerByDtr0 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InpAbSetReportTimerByDtr0"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="instanceAddress">The instance address.</param>
        public InpAbSetReportTimerByDtr0(DaliAddressType addressType, byte address, byte instanceAddress) :
            base(DaliProtocolType.DaliInput, QueryMode.Command, true, CommandPriority.Priority4, 0, 24)
        {
            //  Set command data
            InpAddressCode = GetAddressByte(addressType, address);
            // The instance byte uses the instance number form. The address byte is built
            // without the third GetAddressByte argument that the ballast commands pass. The
            // command is sent in a 24-bit frame at highest priority and marked repeatable.
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
            // Opcode 0x10 makes the device copy DTR0 into its report timer. The value has to be
            // written to DTR0 first, or the device stores whatever DTR0 held before.
            InpOpCode = 0x10;
        }

        #endregion
    }
}
