/*
 * Abstract ENet base for DMX/RDM that joins TorverexDmxRdmInterface with IENetFunctionalInterface
 * and passes the device, live interface and RDM manager to it.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Rdm;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX
{
    internal abstract class ENetDmxInterface : TorverexDmxRdmInterface, IENetFunctionalInterface
    {
        #region Constructor

        protected ENetDmxInterface(ISystemDevice device, ILiveDevice liveInterface, SympholightRdmManager sympholightRdmManager)
            : base(device, liveInterface, sympholightRdmManager)
        {
        }

        #endregion
    }
}
