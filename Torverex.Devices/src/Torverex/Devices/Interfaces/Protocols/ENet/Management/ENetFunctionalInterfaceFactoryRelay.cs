using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Relay;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// IFunctionalInterfaceFactory which provides RelayInterface instances through the createFuncitonalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryRelay : IFunctionalInterfaceFactory<IRelayInterface>
	{
		/// <summary>
		/// Creates a RelayInterface based off of the given parameters
		/// </summary>
		/// <param name="systemDevice">the underling selected hardware model this device should be based off of</param>
		/// <param name="liveDevice">the actual physical device to communicate with</param>
		/// <returns>
		/// a RelayInterface based off of the given parameters or null if this device can not function as a relay
		/// </returns>
		public IRelayInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			ENetRelayInterface niRelay = null;
			var deviceSympholight = liveDevice as LiveENet2InterfaceSympl;

			// Only relay hardware offers relays.
			if (deviceSympholight != null && deviceSympholight.HardwareType == SymplHardwareType.Relay)
			{
				niRelay = new ENet2RelayInterfaceSympl(systemDevice, deviceSympholight);
			}
			// Null when no relay hardware is connected.
			return niRelay;
		}
	}
}
