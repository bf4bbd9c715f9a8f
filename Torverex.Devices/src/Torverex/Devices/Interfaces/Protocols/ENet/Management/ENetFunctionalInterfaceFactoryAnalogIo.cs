using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.AnalogIo;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfaceFactory which provides AnalogIOInterface instances for ENet devices through the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryAnalogIo : IFunctionalInterfaceFactory<IAnalogIoInterface>
	{
		/// <summary>
		/// Creates an AnalogIoInterface based of the given parameters
		/// </summary>
		/// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
		/// <param name="liveDevice">the actual live device to communicate to</param>
		/// <returns>
		/// An AnalogIoInterface used for the given parameters or null if this device type does not function as an analog io device
		/// </returns>
		public IAnalogIoInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			// Only analog I/O hardware offers analog I/O; every other device yields null.
			ENetAnalogIoInterface niAnalogIo = null;

			var deviceSympholight = liveDevice as LiveENet2InterfaceSympl;
			// The cast fails for non-Sympholight devices, which then also get null.
			if (deviceSympholight != null && deviceSympholight.HardwareType == SymplHardwareType.AnalogIo)
			{
				niAnalogIo = new ENet2AnalogIoInterfaceSympl(systemDevice, deviceSympholight);
			}
			return niAnalogIo;
		}
	}
}
