/*
 * Lets a requester borrow a remote ENet device through TryRequestRemoteDevice and hand it back
 * through GiveBackRemoteDevice. It also raises device events and takes bus interfaces paired with
 * their functional interfaces.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	internal interface IManagedENetInterfaceInternal
	{
		event EventHandler<ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;

		/// <summary>
		/// The return value tells whether a device was granted; read device only when it is true.
		/// </summary>
		bool TryRequestRemoteDevice(IEnetDeviceUser requester, out IRemoteENetDevice device);

		/// <summary>
		/// The device is passed by ref, so the implementation can overwrite the caller's variable
		/// when it takes the device back.
		/// </summary>
		void GiveBackRemoteDevice(ref IRemoteENetDevice device);

		void AddBusInterface(ILiveBusInterface busInterface, IENetFunctionalInterface functionalInterface);

		void ResetBusInterfaces();
	}
}
