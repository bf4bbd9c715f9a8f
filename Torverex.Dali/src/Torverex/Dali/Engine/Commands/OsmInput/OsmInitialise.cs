using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Device Command 2 - enters the initialise state activating up IsDeviceInitialising. The command specific data is selected via the value in Data0. 
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmInitialise : DaliCommand
    {
        /// <summary>
        /// The address arguments are not used for the address field. They are folded into Data0 to
        /// choose which devices enter initialisation.
        /// </summary>
        public OsmInitialise(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 0xA5;
            Data1 = 0xFF;
            // GetInitialiseDeviceByte encodes the address type and address into one selector byte
            // under special command 0xA5.
            Data0 = this.GetInitialiseDeviceByte(addressType, address);
        }
    }
}
