/*
 * Abstract base for Modbus TCP functional interfaces, pairing a system device with its live
 * interface. Subclasses supply Open, Close, Dispose and IndexingValuesSetup. SetActive calls Open
 * or Close only on a real state change. Unlike the serial interface, the constructor reads no
 * attributes and does not call SetActive, so an instance stays inactive until a subclass activates
 * it.
 */
using System;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using log4net;

namespace Torverex.Devices.Interfaces.Modbus;

public abstract class ModbusTcpInterface : IModbusTcpInterface, IFunctionalInterface, IDisposable
{
	protected readonly ILog _logBook = LogManager.GetLogger(typeof(ModbusTcpInterface));

	private bool _isActive;

	private readonly ISystemDevice _systemDevice;

	private readonly ILiveDevice _liveInterface;

	private EventHandler<ModbusDataReceivedEventArgs> _dataReceived;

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
			// Lock-free subscribe: retry the combine until the compare-exchange sees the same
			// delegate it started from, so concurrent adds are not lost.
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

	/// <summary>
	/// Only stores the two references and performs no validation.
	/// </summary>
	protected ModbusTcpInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
	{
		_systemDevice = systemDevice;
		_liveInterface = liveInterface;
	}

	protected virtual void OnDataReceived(ModbusDataReceivedEventArgs e)
	{
		// Reads the field once, so a concurrent unsubscribe cannot leave a null delegate to
		// invoke.
		_dataReceived?.Invoke(this, e);
	}

	/// <summary>
	/// Example: on an active instance, SetActive(false) sets IsActive to false and then calls
	/// Close, and a second SetActive(false) returns at once.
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

	/// <summary>
	/// Ignores null. Otherwise it forwards the accessor to the subclass's IndexingValuesSetup.
	/// </summary>
	internal void OnValuesSetupChanged(IAttributeAccessorBase attributeAccessor)
	{
		if (attributeAccessor != null)
		{
			IndexingValuesSetup(attributeAccessor);
		}
	}

	public abstract void Dispose();

	public abstract void Open();

	public abstract void Close();

	/// <summary>
	/// Being internal abstract, it can only be overridden by subclasses in this assembly.
	/// </summary>
	internal abstract void IndexingValuesSetup(IAttributeAccessorBase setupAttributeAccessor);
}
