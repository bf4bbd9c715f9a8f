/*
 * Builds a SyrovioInput query aimed at one channel of a device. The device goes into
 * OsmAddressCode via GetAddressByte, Data1 is fixed at 200, and Data0 carries the channel byte.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryChannelResolution : DaliCommand
    {
        public OsmQueryChannelResolution(DaliAddressType addressType, byte address, byte channel) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 200;
            Data0 = GetChannelByte(channel);
            // Set to 1 here, while the signal-mode and state channel queries leave
            // ResendQueryCountDown at the base class value.
            ResendQueryCountDown = 1;
        }
    }
}
