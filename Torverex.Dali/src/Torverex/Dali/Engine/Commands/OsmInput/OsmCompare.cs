using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// Check for multiple addressed devices with identical Random Address high, middle, low bytes Compare command addresses all devices with Device Select = ‘1’; those with RA equal to or less than ToBeCompared RA return a Backward Message with “Yes.”
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmCompare : DaliCommand
    {
        /// <summary>
        /// This has no address parameter. Data2 holds a special command class, and the fixed bytes
        /// make every instance identical.
        /// </summary>
        public OsmCompare() :
                base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority1, 0, 24)
        {
            // Data2 0xA9 is the compare code. The random address compared against comes from
            // earlier search steps, not from this frame.
            Data2 = 0xA9;
            Data1 = 0xFF;
            Data0 = 0x00;
        }
    }
}
