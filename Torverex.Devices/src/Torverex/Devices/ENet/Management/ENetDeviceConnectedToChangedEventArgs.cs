/*
 * Event data holding a device's MAC address together with its old and new IP addresses. All three
 * are fixed at construction and stored as given, including null values.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;

namespace Torverex.Devices.ENet.Management
{
	public class ENetDeviceConnectedToChangedEventArgs : EventArgs
	{
		private readonly IPAddress _oldIp;

		private readonly IPAddress _newIp;

		private readonly PhysicalAddress _mac;

		public IPAddress OldIp => _oldIp;

		public IPAddress NewIp => _newIp;

		public PhysicalAddress Mac => _mac;

		public ENetDeviceConnectedToChangedEventArgs(IPAddress oldIp, IPAddress newIp, PhysicalAddress mac)
		{
			_oldIp = oldIp;
			_newIp = newIp;
			_mac = mac;
		}
	}
}
