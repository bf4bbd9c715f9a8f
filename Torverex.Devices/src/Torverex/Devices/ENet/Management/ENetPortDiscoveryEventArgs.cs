/*
 * Pairs a remote ENet device with the discovery event that concerns it. Both values are set once
 * in the constructor and exposed read-only.
 */
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;

namespace Torverex.Devices.ENet.Management
{
	public class ENetPortDiscoveryEventArgs : EventArgs
	{
		private readonly RemoteENetDevice _device;

		private readonly ENetDiscoveryEvent _event;

		public RemoteENetDevice Device => _device;

		public ENetDiscoveryEvent Event => _event;

		public ENetPortDiscoveryEventArgs(RemoteENetDevice device, ENetDiscoveryEvent e)
		{
			_device = device;
			_event = e;
		}
	}
}
