/*
 * Mirrors the ENet devices that the ENet manager reports into the devices manager and, when the
 * new engine is configured, into the distributed lighting system. Activate first registers every
 * device already online through Load, then subscribes to the manager's DeviceFound and DeviceLost
 * events so later arrivals and departures are applied as they happen. Each device is routed by its
 * concrete interface type: ENet1, legacy and Sympl interfaces become live devices, and render
 * engines go to the lighting system. Sympholight interfaces are also registered as instances.
 * Deactivate only unsubscribes; devices already added stay registered.
 */
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using System;
using A;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	internal sealed class ENetManagerObserver : IENetManagerObserver
	{
		#region private fields

		private readonly IDevicesManager _devicesManager;
		private readonly ENetManager _enetManager;
		private readonly IDistributedLightingSystem _distributedLightingSystem;

		/// <summary>
		/// Guards Activate and Deactivate against repeated calls, and makes both event handlers
		/// ignore any event that arrives while the observer is inactive.
		/// </summary>
		private bool _active;

		#endregion

		public ENetManagerObserver(IENetManager enetManager, IDevicesManager devicesManager, ISympholightConfigurationInternal configuration)
		{
			// The cast to the concrete ENetManager throws InvalidCastException when another
			// IENetManager implementation is passed in.
			_enetManager = (ENetManager)enetManager;
			_devicesManager = devicesManager;

			// Without the new engine the lighting system field stays null, and every render-engine
			// call below is skipped through the null-conditional operator.
			if (configuration.UsesNewEngine)
			{
				_distributedLightingSystem = Base.IoC.Get<IDistributedLightingSystem>();
				if (_distributedLightingSystem == null)
				{
					// Construction fails here when the new engine is configured but the IoC
					// container yields no IDistributedLightingSystem.
					throw new NullReferenceException();
				}
			}
		}

		#region IENetManagerObserver Members

		/// <summary>
		/// Load runs before the event handlers are attached, so devices already online are taken
		/// from the manager's device array rather than from events.
		/// </summary>
		public void Activate()
		{
			if (!_active)
			{
				Load();

				AddEventHandlers();

				_active = true;
			}
		}

		/// <summary>
		/// Removes only the subscriptions; nothing that was added to the devices manager or the
		/// lighting system is removed again.
		/// </summary>
		public void Deactivate()
		{
			if (_active)
			{
				RemoveEventHandlers();
				_active = false;
			}
		}

		#endregion

		#region private methods

		private void AddEventHandlers()
		{
			_enetManager.DeviceFound += HandleDeviceFound;
			_enetManager.DeviceLost += HandleDeviceLost;
		}

		private void RemoveEventHandlers()
		{
			_enetManager.DeviceFound -= HandleDeviceFound;
			_enetManager.DeviceLost -= HandleDeviceLost;
		}

		private void Load()
		{
			// go through all active devices and add them to the DevicesManager:
			var managedInterfaceArray = _enetManager.GetDeviceArray();

			// Only online devices are registered; offline entries in the array are skipped and are
			// not added later unless a DeviceFound event reports them.
			foreach (var device in managedInterfaceArray)
			{
				if (device.IsOnline)
				{
					var liveENet1 = device as LiveENet1Interface;
					var liveENet2Temp = device as LiveENet2InterfaceLegacy;
					var liveENet2Sympl = device as LiveENet2InterfaceSympl;
					var liveENet2SymplNew = device as LiveENet2InterfaceSympholight;

					// The hardware type is read only from LiveENet2InterfaceSympl; every other
					// device is mapped with None.
					var deviceType = ENetDeviceTypeMappings.FindSystemDeviceType(device.ENetDeviceType, liveENet2Sympl == null ? Contracts.Internal.Enet.Protocol.SymplHardwareType.None : liveENet2Sympl.HardwareType);

					// The checks run in a fixed order and the first matching interface type wins,
					// so a device matching several types is added only once.
					if (liveENet1 != null)
					{
						_devicesManager.AddLiveDevice(liveENet1, deviceType);
					}
					else if (liveENet2Temp != null)
					{
						_devicesManager.AddLiveDevice(liveENet2Temp, deviceType);
					}
					else if (liveENet2Sympl != null)
					{
						_devicesManager.AddLiveDevice(liveENet2Sympl, deviceType);
					}
					// As in HandleDeviceFound, render engines already online go to the distributed
					// lighting system.
					else if (device is LiveENet2InterfaceRenderEngine liveENet2SymplEngine)
					{
						_distributedLightingSystem?.AddLiveRenderEngine(liveENet2SymplEngine);
					}

					// This check is separate from the chain above, so a Sympholight interface that
					// also matched one of the earlier types is registered both as a live device
					// and as a Sympholight instance.
					if (device.ENetDeviceType == Contracts.Internal.Enet.Protocol.ENetDeviceType.Sympholight && liveENet2SymplNew != null)
					{
						_devicesManager.AddSympholightInstance(liveENet2SymplNew);
					}
				}
			}
		}

		/// <summary>
		/// Applies the same routing as Load to a single device, without the online check, and
		/// ignores events whose device is null.
		/// </summary>
		private void HandleDeviceFound(object sender, ENetDeviceEventArgs e)
		{
			if (!_active)
				return;

			var device = e.Device;
			if (device != null)
			{

				var liveEnet1 = device as LiveENet1Interface;
				var liveEnet2Temp = device as LiveENet2InterfaceLegacy;
				var liveEnet2Sympl = device as LiveENet2InterfaceSympl;
				var liveEnet2SymplNew = device as LiveENet2InterfaceSympholight;

				var deviceType = ENetDeviceTypeMappings.FindSystemDeviceType(device.ENetDeviceType, liveEnet2Sympl == null ? Contracts.Internal.Enet.Protocol.SymplHardwareType.None : liveEnet2Sympl.HardwareType);

				var liveEnet2SymplEngine = device as LiveENet2InterfaceRenderEngine;

				if (liveEnet1 != null)
				{
					_devicesManager.AddLiveDevice(liveEnet1, deviceType);
				}
				else if (liveEnet2Temp != null)
				{
					_devicesManager.AddLiveDevice(liveEnet2Temp, deviceType);
				}
				else if (liveEnet2Sympl != null)
				{
					_devicesManager.AddLiveDevice(liveEnet2Sympl, deviceType);
				}
				else if (liveEnet2SymplEngine != null)
				{
					_distributedLightingSystem?.AddLiveRenderEngine(liveEnet2SymplEngine);
				}

				if (device.ENetDeviceType == Contracts.Internal.Enet.Protocol.ENetDeviceType.Sympholight && liveEnet2SymplNew != null)
				{
					_devicesManager.AddSympholightInstance(liveEnet2SymplNew);
				}
			}
		}

		/// <summary>
		/// Reverses HandleDeviceFound using the same type order: live devices and render engines
		/// are removed, and Sympholight interfaces are also removed as instances.
		/// </summary>
		private void HandleDeviceLost(object sender, ENetDeviceEventArgs e)
		{
			if (!_active)
				return;

			var liveEnet1 = e.Device as LiveENet1Interface;
			var liveEnet2Temp = e.Device as LiveENet2InterfaceLegacy;
			var liveEnet2Sympl = e.Device as LiveENet2InterfaceSympl;
			var liveEnet2SymplNew = e.Device as LiveENet2InterfaceSympholight;
			var liveEnet2SymplEngine = e.Device as LiveENet2InterfaceRenderEngine;

			if (liveEnet1 != null)
			{
				_devicesManager.RemoveLiveDevice(liveEnet1);
			}
			else if (liveEnet2Temp != null)
			{
				_devicesManager.RemoveLiveDevice(liveEnet2Temp);
			}
			else if (liveEnet2Sympl != null)
			{
				_devicesManager.RemoveLiveDevice(liveEnet2Sympl);
			}
			else if (liveEnet2SymplEngine != null)
			{
				_distributedLightingSystem?.RemoveLiveRenderEngine(liveEnet2SymplEngine);
			}

			if (e.Device.ENetDeviceType == Contracts.Internal.Enet.Protocol.ENetDeviceType.Sympholight && liveEnet2SymplNew != null)
			{
				_devicesManager.RemoveSympholightInstance(liveEnet2SymplNew);
			}
		}

		#endregion
	}
}
