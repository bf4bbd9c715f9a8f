/*
 * Builds the device-type-8 command that assigns a colour to a linked channel for the addressed
 * gear. It uses priority 5 and plain command mode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    ///	Models the actual standard DALI <B>Type-8</B> command <c>AssignColorToLinkedChannel</c> (OpCode 32 - EXTCommand 245).
    /// </summary>
    internal class Std1Type8AssignColorToLinkedChannel: DaliCommand
    {
        #region Constructors

        /// <summary>
        /// Passes true as the third base argument, like the DTR0 setters, but this constructor
        /// never sets IsUsingDtr.
        /// </summary>
        public Std1Type8AssignColorToLinkedChannel(DaliAddressType addressType, byte address)
            : base(
            Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard,
            QueryMode.Command,
            true,
            CommandPriority.Priority5,
            0,
            16)
        {
            StdAddressCode = GetAddressByte(addressType, address, true);
            // 0xF5 is 245; Std1Type6QueryLoadIncrease sends the same byte as a query.
            StdOpCode = 0xF5;      // std 32 = opcode 245
        }

        #endregion // Constructors
    }
}
