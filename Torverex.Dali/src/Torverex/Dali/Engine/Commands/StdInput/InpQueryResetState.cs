/*
 * Builds a device-level DaliInput query that expects an answer at Priority2. Its opcode comes from
 * DaliInpGenericCommandType.QueryResetState, not from a literal, and the parameterless form reuses
 * the addressed constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryResetState : DaliCommand
    {
        #region constructors

        /// <summary>
        /// This constructor chains to the addressed one with Broadcast and 0, so both forms run the
        /// same body, and the 0 reaches GetAddressByte together with Broadcast.
        /// </summary>
        public InpQueryResetState()
            : this(DaliAddressType.Broadcast, 0)
        {
        }

        // Command 0x48 (DaliInpGenericCommandType.QueryResetState) / device instance
        public InpQueryResetState(DaliAddressType addressType, byte address) : base(
            DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)
        {
            InpAddressCode = GetAddressByte(addressType, address, false);
            InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.Device);
            // The enum value is cast to a byte, so the opcode follows whatever
            // DaliInpGenericCommandType defines for QueryResetState.
            InpOpCode = (byte)DaliInpGenericCommandType.QueryResetState;
        }

        #endregion constructors
    }
}
