using System;
using System.Collections.ObjectModel;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;

namespace Torverex.Devices.Interfaces.EBus
{
	/// <summary>
	/// The enum is marked as flags, but Special equals On | Signal (1 | 2 = 3), so Special cannot
	/// be told apart from that combination when values are tested bitwise.
	/// </summary>
	[Flags]
	public enum EBusLedState
	{
		Off = 0,
		On = 1,
		Signal = 2,
		Special = 3
	}

	/// <summary>
	/// One endpoint stands for a single device on the eBUS; the key, jog and infrared events report
	/// input from that device through the same event argument type.
	/// </summary>
	public interface IEBusEndpoint
	{
		/// <summary>
		/// A description containing the device name, manufacturer number and category
		/// </summary>
		EBusDeviceInfo DeviceInfo { get; }

		/// <summary>
		/// This event occurs when a key on any device is pressed.
		/// </summary>
		event EventHandler<EBusEndpointEventArgs> KeyPressed;

		/// <summary>
		/// This event occurs when a key on any device is released.
		/// </summary>
		event EventHandler<EBusEndpointEventArgs> KeyReleased;

		/// <summary>
		/// This event occurs when a Jog wheel changed on any device.
		/// </summary>
		event EventHandler<EBusEndpointEventArgs> JogModified;

		/// <summary>
		/// Raised when infrared input is received; it uses the same event argument type as the key
		/// and jog events.
		/// </summary>
		event EventHandler<EBusEndpointEventArgs> InfraredReceived;

		/// <summary>
		/// Changes the button LEDs on this device
		/// </summary>
		/// <param name="states">An array of LED states. The array length must match the number of buttons on the device.</param>
		void SetLedState(EBusLedState[] states);
	}

	/// <summary>
	/// Bus-level access to the eBUS; device lists come from UpdateBusStatus, so GetConnectedDevices
	/// reflects the last scan.
	/// </summary>
	public interface IEBusInterface : IFunctionalInterface
	{
		/// <summary>
		/// This event occurs when the bus has changed.
		/// </summary>
		event EventHandler BusChanged;

		/// <summary>
		/// This event occurs when data from the eBUS was received.
		/// </summary>
		event EventHandler<EBusDataReceivedEventArgs> EBusDataReceived;

		/// <summary>
		/// Search for newly connected devices, downscan devices and queries the their 
		/// serial numbers.
		/// </summary>
		void UpdateBusStatus();

		/// <summary>
		/// Gets the connected devices.
		/// </summary>
		/// <returns></returns>
		ReadOnlyCollection<EBusDeviceInfo> GetConnectedDevices();

		/// <summary>
		/// Writes the data.
		/// </summary>
		/// <param name="ignoreProtection"></param>
		/// <param name="variables"></param>
		void WriteEBusData(bool ignoreProtection, params EBusPnvData[] variables);
	}
}
