/*
 * Wraps a system device and its live serial interface as a Modbus serial functional interface. The
 * constructor reads the config id and Active flag from the device's generic Modbus bus interface
 * and the bus id from its serial bus interface. It then calls SetActive with that flag, and
 * SetActive calls Open or Close only when the state actually flips. Open, Close, Dispose and
 * IndexingValuesSetup have empty bodies here. Both events use lock-free accessors, so handlers can
 * be added and removed from several threads.
 */
using System;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Modbus.Topology;
using log4net;

namespace Torverex.Devices.Interfaces.Modbus;

public class ModbusSerialInterface : IModbusSerialInterface, IFunctionalInterface, IDisposable
{
	protected readonly ILog _logBook = LogManager.GetLogger(typeof(ModbusSerialInterface));

	/// <summary>
	/// Holds the serial bus interface's BusId attribute. It stays 0 when the device has no such
	/// interface.
	/// </summary>
	private byte _busId;

	/// <summary>
	/// Holds the generic interface's Active attribute. It is false when the device has no generic
	/// Modbus interface.
	/// </summary>
	private readonly bool _connect;

	private bool _isActive;

	private readonly ISystemDevice _systemDevice;

	private readonly ILiveDevice _liveInterface;

	private EventHandler<ModbusDataReceivedEventArgs> _dataReceived;

	private EventHandler _serialBusChanged;

	/// <summary>
	/// Stays Guid.Empty when the device has no generic Modbus interface.
	/// </summary>
	private Guid _busInterfaceConfId = Guid.Empty;

	public bool IsActive
	{
		get
		{
			return _isActive;
		}
		private set
		{
			_isActive = value;
		}
	}

	public ISystemDevice Device => _systemDevice;

	public ILiveDevice LiveInterface => _liveInterface;

	public event EventHandler<ModbusDataReceivedEventArgs> DataReceived
	{
		add
		{
			// Compare-and-swap loop: combine the handler into a snapshot and store it only if the
			// field still holds that snapshot, otherwise retry with the newer value. Without it,
			// concurrent subscribers could overwrite each other.
			EventHandler<ModbusDataReceivedEventArgs> eventHandler = _dataReceived;
			EventHandler<ModbusDataReceivedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModbusDataReceivedEventArgs> value2 = (EventHandler<ModbusDataReceivedEventArgs>)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _dataReceived, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			// Same retry loop as add, using Delegate.Remove.
			EventHandler<ModbusDataReceivedEventArgs> eventHandler = _dataReceived;
			EventHandler<ModbusDataReceivedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler<ModbusDataReceivedEventArgs> value2 = (EventHandler<ModbusDataReceivedEventArgs>)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _dataReceived, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	public event EventHandler SerialBusChanged
	{
		add
		{
			// Same lock-free pattern as DataReceived, applied to SerialBusChanged.
			EventHandler eventHandler = _serialBusChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _serialBusChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler eventHandler = _serialBusChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _serialBusChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	public ModbusSerialInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
	{
		_systemDevice = systemDevice;
		_liveInterface = liveInterface;
		// A missing interface gives null, which leaves the matching fields at their defaults
		// instead of throwing.
		IBusInterface busInterface = systemDevice.FindSoleInterface(ModbusBusGenericInterface.Type);
		if (busInterface != null)
		{
			_busInterfaceConfId = busInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeConfigId);
			_connect = busInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeActive);
		}
		busInterface = systemDevice.FindSoleInterface(ModbusBusSerialInterface.Type);
		if (busInterface != null)
		{
			_busId = busInterface.GetAttributeValue(ModbusBusSerialInterface.AttributeBusId);
		}
		// IsActive starts false, so Active = false changes nothing, while Active = true sets
		// IsActive and calls Open.
		SetActive(_connect);
	}

	public void Dispose()
	{
	}

	public void Open()
	{
	}

	public void Close()
	{
	}

	/// <summary>
	/// A null accessor is ignored.
	/// </summary>
	internal void OnValuesSetupChanged(IAttributeAccessorBase attributeAccessor)
	{
		if (attributeAccessor != null)
		{
			IndexingValuesSetup(attributeAccessor);
		}
	}

	protected virtual void OnDataReceived(ModbusDataReceivedEventArgs e)
	{
		// The null-conditional reads the field once, so a handler removed on another thread
		// between the check and the call cannot cause a null dereference.
		_dataReceived?.Invoke(this, e);
	}

	/// <summary>
	/// Returns early when the state is unchanged. For example, SetActive(true) twice calls Open
	/// once, and SetActive(false) on an inactive interface calls nothing.
	/// </summary>
	protected void SetActive(bool value)
	{
		if (value == IsActive)
		{
			return;
		}
		IsActive = value;
		if (value)
		{
			Open();
		}
		else
		{
			Close();
		}
	}

	internal void IndexingValuesSetup(IAttributeAccessorBase setupAttributeAccessor)
	{
	}
}
