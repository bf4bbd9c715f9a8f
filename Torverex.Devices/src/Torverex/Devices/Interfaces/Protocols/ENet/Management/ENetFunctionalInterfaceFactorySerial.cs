using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Serial;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Implements IFunctionalInterfacefactory which provides SerialInterface for enet devices throught the createFunctionalInterface method
    /// </summary>
    public sealed class ENetFunctionalInterfaceFactorySerial : IFunctionalInterfaceFactory<ISerialInterface>
    {
        /// <summary>
        /// create a SerialInterface based of the given parameters
        /// </summary>
        /// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
        /// <returns>
        /// A SerialInterface used for the given parameters or null if this device type does not function as a serial device
        /// </returns>
        public ISerialInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            // Serial access is offered only by serial hardware; every other
            // device yields null.
            ENetSerialInterface niSerial = null;
            var deviceEnet = liveDevice as LiveENet2InterfaceSympl;
            // Non-Sympholight devices fail the cast and are skipped by the null check.
            if (deviceEnet != null && deviceEnet.HardwareType == SymplHardwareType.Serial)
            {
                niSerial = new ENet2SerialInterfaceSympl(systemDevice, deviceEnet);
            }
            return niSerial;
        }
    }
}
