/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 194. The H, M and L variants
 * use 194, 195 and 196 and all set ResendQueryCountDown to 1.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryRandomAddressH : DaliCommand
    {
        public OsmQueryRandomAddressH(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 194;
            ResendQueryCountDown = 1;
        }
    }
}
