using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Dali;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfacefactory which provides DaliInterface instances for enet devices through the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryDali : IFunctionalInterfaceFactory<IDaliInterface>
	{
		/// <summary>
		/// create a DaliInterface based of the given parameters
		/// </summary>
		/// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
		/// <returns>
		/// A DaliInterface used for the given parameters or null if this device type does not function as a dali device.
		/// </returns>
		public IDaliInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			// DALI is offered only by the DALI hardware; every other device,
			// Sympholight or not, yields null.
			ENetDaliInterface niDali = null;
			var deviceSympholight = liveDevice as LiveENet2InterfaceSympl;
			// A device that is not an LiveENet2InterfaceSympl is skipped by the null check.
			if (deviceSympholight != null && deviceSympholight.HardwareType == SymplHardwareType.Dali)
			{
				niDali = new ENet2DaliInterfaceSympl(systemDevice, deviceSympholight);
			}
			return niDali;
		}
	}
}
