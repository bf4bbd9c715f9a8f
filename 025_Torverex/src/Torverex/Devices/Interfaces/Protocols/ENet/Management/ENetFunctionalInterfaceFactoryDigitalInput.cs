using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfaceFactory which provides DigitalInputInterfaces for ENet Devices through the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryDigitalInput : IFunctionalInterfaceFactory<IDigitalInputInterface>
	{
		/// <summary>
		/// creates a DigitalInputInterface from the given parameters
		/// </summary>
		/// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
		/// <param name="liveDevice">the actual physical device to communicate too</param>
		/// <returns>
		/// a DigitalInputInterface created from the given parameters
		/// or null of the deviceTye from <paramref name="liveDevice"/> does not function as a digital input device
		/// </returns>
		public IDigitalInputInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			// Null unless the live device is an OSG module of one of the listed types.
			ENetFunctionalInterfaceBaseDigitalInput niDigitalInput = null;

			var deviceOsg = liveDevice as OsgModuleInterface;
			if (deviceOsg != null)
			{
				// Only Ascii, BasicED4 and Relay modules have digital inputs; other OSG module
				// types fall through and yield null.
				switch (deviceOsg.ENetDeviceType)
				{
					case ENetDeviceType.Ascii:
					case ENetDeviceType.BasicED4:
					case ENetDeviceType.Relay:
						niDigitalInput = new DigitalInputInterface(systemDevice, deviceOsg);
						break;
				}
			}


			return niDigitalInput;
		}
	}
}
