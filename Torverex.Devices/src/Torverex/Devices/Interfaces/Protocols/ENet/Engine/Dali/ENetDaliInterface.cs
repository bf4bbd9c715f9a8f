/*
 * Abstract ENet base for DALI that joins DaliInterface with IENetFunctionalInterface and leaves
 * Dispose to each concrete ENet variant.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Dali
{
    internal abstract class ENetDaliInterface : DaliInterface, IENetFunctionalInterface
    {
        #region Members

        /// <see cref="IENetFunctionalInterface" />
        public abstract void Dispose();

        #endregion

        #region Constructor

        protected ENetDaliInterface(ISystemDevice device, ILiveDevice liveInterface)
            : base(device, liveInterface)
        {
        }

        #endregion
    }
}
