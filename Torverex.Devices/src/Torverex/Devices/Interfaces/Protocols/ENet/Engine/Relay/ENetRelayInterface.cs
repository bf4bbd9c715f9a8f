/*
 * Shared base for relay interfaces on ENet drivers, joining the relay interface with the ENet
 * functional interface and making each subclass supply Dispose.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Relay;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Relay
{
	internal abstract class ENetRelayInterface : RelayInterface, IENetFunctionalInterface
	{
		protected ENetRelayInterface(ISystemDevice device, ILiveDevice liveInterface)
			: base(device, liveInterface)
		{
		}

		public abstract void Dispose();
	}
}
