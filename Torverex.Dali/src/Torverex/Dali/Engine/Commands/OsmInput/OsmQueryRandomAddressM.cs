/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 195, between the H variant's
 * 194 and the L variant's 196. ResendQueryCountDown is 1.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryRandomAddressM : DaliCommand
    {
        public OsmQueryRandomAddressM(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 195;
            ResendQueryCountDown = 1;
        }
    }
}
