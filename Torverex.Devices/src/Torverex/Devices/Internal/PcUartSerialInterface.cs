/*
 * Drives a PC serial port through System.IO.Ports.SerialPort using the attributes of the device's
 * RS-232 bus interface. The constructor reads the initial settings, subscribes to the live port's
 * mute changes and tries to open the port. The port opens only while the object is not disposed,
 * `_Active` (the Active attribute) is true and `_Enabled` (not muted) is true; clearing either
 * tears it down. Each attribute update is cached and applied at once to an open port, and received
 * bytes are raised through the base DataReceived event. Sending bytes and raising received ones
 * both require a license level other than None and AutomationLicense.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Serial.Topology;
using log4net;
using SerialDataReceivedEventArgs = Torverex.Devices.Interfaces.Serial.SerialDataReceivedEventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Internal;

internal sealed class PcUartSerialInterface : SerialInterfaceBase, IDisposable
{
	private readonly ILog _Logger = LogManager.GetLogger("Devices", "PcUART");

	private readonly IProtectionService _ProtectionService = IoC.Get<IProtectionService>();

	private bool disposed;

	/// <summary>
	/// Number of bytes requested per read in OnSerialPortDataReceived.
	/// </summary>
	private int _BufferSize = 512;

	private bool _Enabled;

	/// <summary>
	/// Null until SetupSerialPort first runs past its guard; TeardownPort sets it back to null, so
	/// the next setup builds a new instance.
	/// </summary>
	private SerialPort _Ua;

	private SerialBaudrate _Baudrate = SerialBaudrate.Rate115200;

	private SerialDataBits _Databits = SerialDataBits.Bits8;

	private SerialParity _Parity;

	private SerialStopBits _Stopbits = SerialStopBits.One;

	/// <summary>
	/// Stays false when the device has no RS-232 bus interface, and then the port only opens after
	/// an Active attribute update.
	/// </summary>
	private bool _Active;

	private string _PortName;

	private int _ReadTimeout = 500;

	/// <summary>
	/// -1 is SerialPort.InfiniteTimeout, so writes wait without limit by default.
	/// </summary>
	private int _WriteTimeout = -1;

	private bool _DtrEnable;

	private SerialRtsMode _RtsMode;

	/// <summary>
	/// Holds the XonXoff attribute; combined with `_RtsMode` in SetHandshakeFromRtsMode.
	/// </summary>
	private bool _Handshake;

	private readonly SerialPortLiveDevice _LivePort;

	public SerialPortLiveDevice LivePort => _LivePort;

	public int BufferSize
	{
		get
		{
			return _BufferSize;
		}
		set
		{
			// Values below 1 are clamped, e.g. 0 or -5 becomes 1, so a read buffer always has room
			// for a byte.
			_BufferSize = ((value < 1) ? 1 : value);
		}
	}

	internal bool Enabled
	{
		get
		{
			return _Enabled;
		}
		// Setting true only tries to open; the port stays closed while `_Active` is false.
		set
		{
			_Enabled = value;
			if (_Enabled)
			{
				SetupSerialPort();
			}
			else
			{
				TeardownPort();
			}
		}
	}

	public PcUartSerialInterface(ISystemDevice device, SerialPortLiveDevice livePort)
		: base(device, livePort)
	{
		_LivePort = livePort;
		// A live port that starts muted leaves the interface disabled, so the SetupSerialPort call
		// below returns early.
		_Enabled = !livePort.IsMuted;
		livePort.LivePortMutedChanged += OnIsMutedChanged;
		// Without an RS-232 bus interface all defaults above are kept, including `_PortName` as
		// null.
		BusInterface busInterface = device.FindSoleInterface(SerialRs232BusInterface.Type);
		if (busInterface != null)
		{
			_Baudrate = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeBaudrate);
			_Databits = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeDatabits);
			_Parity = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeParity);
			_Stopbits = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeStopbits);
			_Active = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeActive);
			_PortName = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributePort);
			_ReadTimeout = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeReadTimeout);
			_WriteTimeout = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeWriteTimeout);
			_DtrEnable = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeDtrEnable);
			_RtsMode = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeRtsMode);
			_Handshake = busInterface.GetAttributeValue(SerialBusInterfaceAttributes.AttributeXonXoff);
		}
		// A null port name clears the live device's name instead of showing a bare prefix.
		livePort.SetName((_PortName != null) ? ("PcUART: " + _PortName) : null);
		SetupSerialPort();
	}

	public void Dispose()
	{
		if (!disposed)
		{
			disposed = true;
			// `disposed` is set first, so any later SetupSerialPort call returns at its guard.
			TeardownPort();
		}
	}

	/// <summary>
	/// Dispatches on descriptor identity; each branch casts to the accessor type of that attribute,
	/// and unknown descriptors are ignored.
	/// </summary>
	public override void AttributeValueUpdate(AttributeAccessorBase attribute)
	{
		if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeBaudrate)
		{
			OnSerialBaudrateChanged(((AttributeAccessor<SerialBaudrate>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeDatabits)
		{
			OnSerialDataBitsChanged(((AttributeAccessor<SerialDataBits>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeParity)
		{
			OnSerialParityChanged(((AttributeAccessor<SerialParity>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeStopbits)
		{
			OnSerialStopBitsChanged(((AttributeAccessor<SerialStopBits>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeActive)
		{
			OnPcUartEnabledChanged(((AttributeAccessor<bool>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributePort)
		{
			OnPortNameChanged(((AttributeAccessor<string>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeReadTimeout)
		{
			OnReadTimeoutChanged(((AttributeAccessor<int>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeWriteTimeout)
		{
			OnWriteTimeoutChanged(((AttributeAccessor<int>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeDtrEnable)
		{
			OnDtrEnableChanged(((AttributeAccessor<bool>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeRtsMode)
		{
			OnRtsModeChanged(((AttributeAccessor<SerialRtsMode>)attribute).Value);
		}
		else if (attribute.Descriptor == SerialBusInterfaceAttributes.AttributeXonXoff)
		{
			OnXOnXOffChanged(((AttributeAccessor<bool>)attribute).Value);
		}
	}

	public override bool SendData(int port, byte[] buffer)
	{
		// A closed port returns false; with an unlicensed level the write is skipped and true is
		// still returned.
		if (!IsPortOpen())
		{
			return false;
		}
		try
		{
			if (IsLicenseValid())
			{
				_Ua.Write(buffer, 0, buffer.Length);
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private bool IsPortOpen()
	{
		// Any exception from IsOpen is also treated as a closed port.
		if (_Ua == null)
		{
			return false;
		}
		try
		{
			return _Ua.IsOpen;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private void OnSerialBaudrateChanged(SerialBaudrate baudrate)
	{
		// The value is cached first, so a closed port gets it on its next setup; a failed
		// assignment is only logged and the cached value stays.
		_Baudrate = baudrate;
		if (IsPortOpen())
		{
			try
			{
				// The enum's numeric value is passed as the bit rate.
				_Ua.BaudRate = (int)_Baudrate;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port BaudRate - " + ex.Message);
			}
		}
	}

	private void OnSerialDataBitsChanged(SerialDataBits dataBits)
	{
		_Databits = dataBits;
		if (IsPortOpen())
		{
			try
			{
				_Ua.DataBits = (int)_Databits;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port DataBits - " + ex.Message);
			}
		}
	}

	private void OnSerialParityChanged(SerialParity parity)
	{
		_Parity = parity;
		if (IsPortOpen())
		{
			try
			{
				// Cast by numeric value, so SerialParity members must line up with Parity members;
				// the same holds for stop bits.
				_Ua.Parity = (Parity)parity;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port Parity - " + ex.Message);
			}
		}
	}

	private void OnSerialStopBitsChanged(SerialStopBits stopBit)
	{
		_Stopbits = stopBit;
		if (IsPortOpen())
		{
			try
			{
				_Ua.StopBits = (StopBits)stopBit;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port StopBits - " + ex.Message);
			}
		}
	}

	private void OnPcUartEnabledChanged(bool enabled)
	{
		// Setup still needs `_Enabled`, so a muted port stays closed even when Active becomes
		// true.
		_Active = enabled;
		if (_Active)
		{
			SetupSerialPort();
		}
		else
		{
			TeardownPort();
		}
	}

	private void OnPortNameChanged(string portName)
	{
		// The old name is kept so the port is only reopened when the name actually changes.
		string portName2 = _PortName;
		_PortName = portName;
		// The display name follows the new port name even when reopening fails.
		LivePort.SetName((_PortName != null) ? ("PcUART: " + _PortName) : null);
		if (IsPortOpen())
		{
			try
			{
				if (!string.Equals(portName2, portName))
				{
					_Ua.Close();
					_Ua.PortName = portName;
					_Ua.Open();
				}
			}
			catch (Exception ex)
			{
				// An empty name releases the port; any other failure leaves it closed and marks
				// the live device unavailable and offline.
				if (string.IsNullOrEmpty(portName))
				{
					TeardownPort();
				}
				else
				{
					LivePort.SetIsAvailable(isAvailable: false);
					LivePort.SetIsOnline(isOnline: false);
					_Logger.Error("Unable to set serial port PortName - " + ex.Message);
				}
			}
		}
		else
		{
			// A closed port is retried with the new name, which SetupSerialPort reads from
			// `_PortName`.
			SetupSerialPort();
		}
	}

	private void OnReadTimeoutChanged(int readTimeout)
	{
		_ReadTimeout = readTimeout;
		if (IsPortOpen())
		{
			try
			{
				_Ua.ReadTimeout = readTimeout;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port ReadTimeout - " + ex.Message);
			}
		}
	}

	private void OnWriteTimeoutChanged(int writeTimeout)
	{
		_WriteTimeout = writeTimeout;
		if (IsPortOpen())
		{
			try
			{
				_Ua.WriteTimeout = writeTimeout;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port WriteTimeout - " + ex.Message);
			}
		}
	}

	private void OnDtrEnableChanged(bool dtrEnable)
	{
		_DtrEnable = dtrEnable;
		if (IsPortOpen())
		{
			try
			{
				_Ua.DtrEnable = dtrEnable;
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port DtrEnable - " + ex.Message);
			}
		}
	}

	private void OnRtsModeChanged(SerialRtsMode rtsMode)
	{
		_RtsMode = rtsMode;
		if (IsPortOpen())
		{
			try
			{
				SetHandshakeFromRtsMode();
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port RtsMode - " + ex.Message);
			}
		}
	}

	private void OnXOnXOffChanged(bool xOnXOff)
	{
		_Handshake = xOnXOff;
		if (IsPortOpen())
		{
			try
			{
				SetHandshakeFromRtsMode();
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to set serial port Handshake - " + ex.Message);
			}
		}
	}

	/// <summary>
	/// SerialPort throws when RtsEnable is set while Handshake uses RTS, so every case first sets a
	/// non-RTS handshake before touching RtsEnable. Off drives RTS low and On drives it high;
	/// Handshake then hands RTS to hardware flow control, plus XOn/XOff when `_Handshake` is set.
	/// Any other mode changes nothing.
	/// </summary>
	private void SetHandshakeFromRtsMode()
	{
		switch (_RtsMode)
		{
		case SerialRtsMode.Off:
			_Ua.Handshake = (_Handshake ? Handshake.XOnXOff : Handshake.None);
			_Ua.RtsEnable = false;
			break;
		case SerialRtsMode.On:
			_Ua.Handshake = (_Handshake ? Handshake.XOnXOff : Handshake.None);
			_Ua.RtsEnable = true;
			break;
		case SerialRtsMode.Handshake:
			_Ua.Handshake = (_Handshake ? Handshake.XOnXOff : Handshake.None);
			_Ua.RtsEnable = false;
			_Ua.Handshake = (_Handshake ? Handshake.RequestToSendXOnXOff : Handshake.RequestToSend);
			break;
		}
	}

	private void SetupSerialPort()
	{
		// Returns when disposed, inactive, disabled or already open, so repeated calls never
		// reopen an open port.
		if (disposed || !_Active || !_Enabled || IsPortOpen())
		{
			return;
		}
		try
		{
			if (_Ua == null)
			{
				_Logger.Info("Setup the PC UART - Port: " + _PortName);
				// A null or empty name makes SerialPort throw here, and the catch below then tears
				// down.
				_Ua = new SerialPort(_PortName, (int)_Baudrate, (Parity)_Parity, (int)_Databits, (StopBits)_Stopbits)
				{
					ReadTimeout = _ReadTimeout,
					WriteTimeout = _WriteTimeout,
					DtrEnable = _DtrEnable
				};
				// The handler is attached only when the instance is created, so reconfiguring a
				// closed port doesn't add it twice.
				_Ua.DataReceived += OnSerialPortDataReceived;
			}
			else
			{
				_Logger.Info("Closing the PC UART - Port: " + (_PortName ?? "<INVALID>"));
				// Reached when an earlier open was skipped or failed; the cached settings are
				// written again because they may have changed while the port was closed.
				_Ua.Close();
				_Ua.PortName = _PortName;
				_Ua.BaudRate = (int)_Baudrate;
				_Ua.Parity = (Parity)_Parity;
				_Ua.DataBits = (int)_Databits;
				_Ua.StopBits = (StopBits)_Stopbits;
				_Ua.ReadTimeout = _ReadTimeout;
				_Ua.WriteTimeout = _WriteTimeout;
				_Ua.DtrEnable = _DtrEnable;
			}
			SetHandshakeFromRtsMode();
			// A name not in the system's list leaves the port closed with only a log entry; a null
			// name never matches.
			if (SerialPort.GetPortNames().Contains(_PortName))
			{
				_Logger.Info("Open the PC UART - Port: " + (_PortName ?? "<INVALID>"));
				_Ua.Open();
				LivePort.SetIsOnline(isOnline: true);
				LivePort.SetIsAvailable(isAvailable: true);
			}
			else
			{
				_Logger.Error("Unable to open PC UART port " + _PortName + " USB-port can not be found on system");
			}
		}
		catch (Exception ex)
		{
			// With no name the instance is released; otherwise the error is logged and the closed
			// instance is kept for the next attempt.
			if (string.IsNullOrEmpty(_PortName))
			{
				TeardownPort();
			}
			else
			{
				_Logger.Error("Error setting up serial port " + ex.Message, ex);
			}
		}
	}

	private void TeardownPort()
	{
		// Does nothing when no port exists; otherwise marks the live device unavailable and
		// offline before closing.
		if (_Ua != null)
		{
			_Logger.Info("Closing the PC UART - Port: " + (_PortName ?? "<INVALID>"));
			LivePort.SetIsAvailable(isAvailable: false);
			LivePort.SetIsOnline(isOnline: false);
			_Ua.Close();
			// Cleared so that SetupSerialPort builds a new instance and late DataReceived events
			// see null.
			_Ua = null;
		}
	}

	private void OnSerialPortDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
	{
		// Copied once so the whole handler uses one instance even if TeardownPort clears the field
		// meanwhile.
		SerialPort serialPort = _Ua;
		try
		{
			// Eof events, empty input and a missing port are ignored; an exception while checking
			// also just returns.
			if (serialPort == null || serialPort.BytesToRead <= 0 || e.EventType == SerialData.Eof)
			{
				return;
			}
		}
		catch (Exception)
		{
			return;
		}
		byte[] array = new byte[_BufferSize];
		// Stays 0 when the read throws, so a failed read still raises an event with an empty
		// buffer if licensed.
		int num = 0;
		try
		{
			num = serialPort.Read(array, 0, array.Length);
		}
		catch (TimeoutException ex)
		{
			_Logger.DebugFormat("PcUart read timed out in read loop - {0}", ex.Message);
		}
		catch (Exception ex2)
		{
			_Logger.DebugFormat("PcUart read failed - {0}", ex2.Message);
		}
		// With a 512-byte buffer, a read of 20 bytes copies into a 20-byte array, while a full
		// 512-byte read passes the array itself without copying.
		if (num != array.Length)
		{
			byte[] array2 = new byte[num];
			Buffer.BlockCopy(array, 0, array2, 0, num);
			if (IsLicenseValid())
			{
				OnDataReceived(new SerialDataReceivedEventArgs(0, array2, null));
			}
		}
		else if (IsLicenseValid())
		{
			OnDataReceived(new SerialDataReceivedEventArgs(0, array, null));
		}
	}

	private void OnIsMutedChanged(object sender, bool mute)
	{
		// Only a change of state acts: mute tears down an enabled port and unmute re-enables a
		// disabled one; repeated notifications do nothing.
		if (mute && _Enabled)
		{
			_Enabled = false;
			TeardownPort();
		}
		else if (!mute && !_Enabled)
		{
			_Enabled = true;
			SetupSerialPort();
		}
	}

	private bool IsLicenseValid()
	{
		// True only when the level is neither None nor AutomationLicense.
		if (_ProtectionService.LicenseLevel != LicenseLevel.None)
		{
			return _ProtectionService.LicenseLevel != LicenseLevel.AutomationLicense;
		}
		return false;
	}
}
