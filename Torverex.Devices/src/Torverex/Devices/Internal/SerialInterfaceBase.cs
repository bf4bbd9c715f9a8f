/*
 * Shared base for serial interfaces: holds the system device and its live device, exposes
 * DataReceived, and turns strings into bytes for SendData. Subclasses implement SendData and
 * AttributeValueUpdate and raise incoming data through OnDataReceived.
 */
using System;
using Torverex.Base.Data;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Internal;

internal abstract class SerialInterfaceBase : ISerialInterface, IFunctionalInterface
{
	private readonly ISystemDevice device;

	private readonly LiveDevice liveInterface;

	public ISystemDevice Device => device;

	public LiveDevice LiveInterface => liveInterface;

	public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

	public abstract bool SendData(int port, byte[] buffer);

	public abstract void AttributeValueUpdate(AttributeAccessorBase attribute);

	protected SerialInterfaceBase(ISystemDevice device, LiveDevice liveInterface)
	{
		this.device = device;
		this.liveInterface = liveInterface;
	}

	/// <summary>
	/// Converts with BinUtils using the given encoding and returns SendData's result; a null
	/// conversion throws FormatException quoting the string.
	/// </summary>
	public bool SendString(int port, string stringToSend, StringEncoding encoding)
	{
		byte[] array = BinUtils.StringToBin(stringToSend, encoding);
		if (array != null)
		{
			return SendData(port, array);
		}
		throw new FormatException("Error converting String '" + stringToSend + "' to byte[] format");
	}

	protected virtual void OnDataReceived(SerialDataReceivedEventArgs args)
	{
		// With no subscribers the data is dropped.
		DataReceived?.Invoke(this, args);
	}
}
