/*
 * Builds a device-level SyrovioInput query at Priority5 with Data1 192 and Data0 145. Unlike the
 * event or status queries, it sets ResendQueryCountDown to 1.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryDeviceError : DaliCommand
    {
        public OsmQueryDeviceError(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 145;
            ResendQueryCountDown = 1;
        }
    }
}
