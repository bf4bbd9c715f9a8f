using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Input IdentifyDevices Command 0xC0 means ISC (Command Class 0xA3) and the command specific data opcode Data0 13 is identify selected device, making it flash or whatever.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmIdentifySelectedDevice : DaliCommand
    {
        /// <summary>
        /// This has the same layout and priority as OsmIdentifyDevices. Only Data0 distinguishes
        /// the two commands.
        /// </summary>
        public OsmIdentifySelectedDevice(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority3, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC0;
            // 0x0D is 13 in decimal, one above the identify-all value 0x0C.
            Data0 = 0x0D;
        }
    }
}
