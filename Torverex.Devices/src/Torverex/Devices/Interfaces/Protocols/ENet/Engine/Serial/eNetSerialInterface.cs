/*
 * Abstract base joining SerialInterface with IENetFunctionalInterface; it leaves Dispose abstract,
 * so each derived eNet serial engine supplies its own cleanup.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Serial;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Serial {
    internal abstract class ENetSerialInterface :
        SerialInterface,
        IENetFunctionalInterface {
        public abstract void Dispose();

        protected ENetSerialInterface(ISystemDevice   device,
                                      LiveDevice liveInterface)
            : base(device, liveInterface) {
        }
    }
}
