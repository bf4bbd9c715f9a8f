using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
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
			ENetFunctionalInterfaceBaseRelay niRelay = null;
			var deviceEnet = liveDevice as OsgModuleInterface;
			var deviceEnetSymplHardware = liveDevice as IEnetDeviceSympholight;

			// An OSG Relay module is checked first; otherwise only Sympholight Plus hardware
			// offers relays.
			if (deviceEnet != null && deviceEnet.ENetDeviceType == ENetDeviceType.Relay)
			{
				niRelay = new RelayInterface(systemDevice, deviceEnet);
			}
			else if (deviceEnetSymplHardware != null && deviceEnetSymplHardware.HardwareType == SymplHardwareType.SymplPlus)
			{
				niRelay = new SympholightPlusRelayInterface(systemDevice, deviceEnetSymplHardware);
			}
			// Null when neither an OSG relay module nor Sympholight Plus hardware is connected.
			return niRelay;
		}
	}
}
