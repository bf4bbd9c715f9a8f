/*
 * Builds a device-level Command at Priority2 whose third base argument is true. OsmAddressCode
 * holds the target, with Data1 192 and Data0 32.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmReset : DaliCommand
    {
        public OsmReset(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 32;
        }
    }
}
