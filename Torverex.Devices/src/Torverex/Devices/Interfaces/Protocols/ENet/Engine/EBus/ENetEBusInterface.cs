/*
 * Shared base for EBus interfaces on ENet drivers, joining the EBus interface with the ENet
 * functional interface and making each subclass supply Dispose.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.EBus;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.EBus
{
	internal abstract class ENetEBusInterface : EBusInterface, IENetFunctionalInterface
	{
		protected ENetEBusInterface(ISystemDevice device, ILiveDevice liveInterface)
			: base(device, liveInterface)
		{
		}

		public abstract void Dispose();
	}
}
