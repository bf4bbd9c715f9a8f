/*
 * Abstract ENet base for digital inputs that joins DigitalInputInterface with
 * IENetFunctionalInterface and leaves Dispose to each concrete ENet variant.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DigitalInput
{
    internal abstract class ENetDigitalInputInterface : DigitalInputInterface, IENetFunctionalInterface
    {
        #region Members

        /// <see cref="IENetFunctionalInterface" />
        public abstract void Dispose();

        #endregion

        #region Constructor

        protected ENetDigitalInputInterface(ISystemDevice device, ILiveDevice liveInterface)
            : base(device, liveInterface)
        {
        }

        #endregion
    }
}
