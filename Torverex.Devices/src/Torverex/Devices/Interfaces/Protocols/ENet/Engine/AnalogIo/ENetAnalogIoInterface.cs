/*
 * Abstract ENet base for analog I/O that joins AnalogIoInterfaceBase with IENetFunctionalInterface
 * and leaves Dispose to each concrete ENet variant.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Internal;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.AnalogIo
{
    internal abstract class ENetAnalogIoInterface : AnalogIoInterfaceBase, IENetFunctionalInterface
    {
        #region Members

        /// <see cref="IENetFunctionalInterface" />
        public abstract void Dispose();

        #endregion

        #region Constructor

        protected ENetAnalogIoInterface(ISystemDevice device, LiveDevice liveInterface)
            : base(device, liveInterface)
        {
        }

        #endregion
    }
}
