/*
 * Builds a DALI input command with two fixed leading bytes and a last byte chosen by address type.
 * Only single addressing reads the address argument.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpInitialise : DaliCommand
    {

        #region constructors

        public InpInitialise(DaliAddressType addressType, byte address) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, true, CommandPriority.Priority2, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x01;
            switch (addressType)
            {
                case DaliAddressType.Broadcast:
                    Data0 = 0xFF;
                    break;
                case DaliAddressType.Single:
                    // Keeps the low six bits, so address 0x45 gives 0x05 and any value above 63
                    // wraps into 0 to 63.
                    Data0 = (byte) (address & 0x3F);
                    break;
                // Group addressing is encoded exactly like broadcast, so the group number in
                // address is ignored.
                case DaliAddressType.Group:
                    Data0 = 0xFF;
                    break;
                // Any other address type yields 0x80 and also ignores address.
                default:
                    Data0 = 0x80;
                    break;
            }
        }

        #endregion constructors
    }
}
