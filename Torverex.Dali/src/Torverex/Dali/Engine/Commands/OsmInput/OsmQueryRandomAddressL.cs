/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 196, the last of the H/M/L
 * trio at 194, 195 and 196. ResendQueryCountDown is 1.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryRandomAddressL : DaliCommand
    {
        public OsmQueryRandomAddressL(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 196;
            ResendQueryCountDown = 1;
        }
    }
}
