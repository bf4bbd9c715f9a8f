using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Input IdentifyDevices Command 0xC0 means ISC (Command Class 0xA3) and the command specific data opcode Data0 12 is identify all devices, making those flash or whatever.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmIdentifyDevices : DaliCommand
    {
        /// <summary>
        /// Priority Three is the same as the Std identify command. Class 0xC0 with Data0 0x0C
        /// selects identify-all.
        /// </summary>
        public OsmIdentifyDevices(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority3, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC0;
            // 0x0C is 12 in decimal. It differs by one from the selected-device identify value
            // 0x0D.
            Data0 = 0x0C;
        }
    }
}
