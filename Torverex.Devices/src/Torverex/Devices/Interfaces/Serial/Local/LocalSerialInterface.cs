/*
 * Drives a local SerialPort from the serial settings of a system device and opens or closes it as
 * the Active attribute, the live port's mute state and disposal allow. The constructor reads the
 * settings from the device's RS-232 bus interface, names the live port and tries to open it. Later
 * attribute changes arrive through UpdateFromBusInterface. They are cached in fields and, while
 * the port is open, applied to it at once. OpenPort and ClosePort are the only places that create
 * or drop the SerialPort and change the live port's online and available flags. Sent and received
 * bytes pass only while the protection service reports a license level other than NotLicensed.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Autofac;
using log4net;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.Serial.Local
{
    internal sealed class LocalSerialInterface :
        SerialInterface,
        IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "Serial Port");
        private readonly IProtectionService _protectionService =
            IoC.Get<IProtectionService>();

        /// <summary>
        /// Number of bytes read per DataReceived event; the BufferSize setter keeps it at 1 or
        /// more.
        /// </summary>
        private int _bufferSize = 512;
        private Topology.SerialBaudrate _baudRate = Topology.SerialBaudrate.Rate115200;
        private Topology.SerialDataBits _dataBits = Topology.SerialDataBits.Bits8;
        private Topology.SerialStopBits _stopBits = Topology.SerialStopBits.One;
        /// <summary>
        /// These defaults, with the ones above, remain in force when the device has no RS-232 bus
        /// interface; -1 is the SerialPort value for an infinite timeout.
        /// </summary>
        private int _readTimeout = 500;
        private int _writeTimeout = -1;
        private bool _isDisposed;
        /// <summary>
        /// Follows the live port's mute state. OpenPort needs both this and _isActive to be true.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// Null after ClosePort; OpenPort builds a new instance only when this is null, and
        /// otherwise reuses it.
        /// </summary>
        private SerialPort _serialPort;
        private Topology.SerialParity _parity;
        private bool _isActive;
        private string _portName;
        private bool _dtrEnable;
        private Topology.SerialRtsMode _rtsMode;
        private bool _xOnXOffHandshake;

        public LocalSerialInterface(
            ISystemDevice systemDevice,
            LiveSerialPort livePort)
            : base(systemDevice, livePort)
        {
            // Assigned before OpenPort runs, because opening and closing update LivePort's flags.
            LivePort = livePort;
            _isEnabled = !livePort.IsMuted;
            livePort.IsMutedChanged += OnIsMutedChanged;

            // Without a bus interface, _isActive stays false and _portName stays null, so the
            // OpenPort call below returns at once and the port stays closed.
            IBusInterface busInterface = systemDevice.FindSoleInterface(
                Topology.SerialRs232BusInterface.Type);
            if (busInterface != null)
            {
                _baudRate = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeBaudrate);
                _dataBits = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeDatabits);
                _parity = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeParity);
                _stopBits = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeStopbits);

                _isActive = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeActive);
                _portName = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributePort);
                _readTimeout = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeReadTimeout);
                _writeTimeout = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeWriteTimeout);

                _dtrEnable = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeDtrEnable);
                _rtsMode = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeRtsMode);
                _xOnXOffHandshake = busInterface.GetAttributeValue(
                    Topology.SerialBusInterfaceAttributes.AttributeXonXoff);
            }

            // A null port name clears the live port's name instead of showing "Serial Port: " with
            // nothing after it.
            livePort.SetName(_portName != null ? "Serial Port: " + _portName : null);

            OpenPort();
        }

        #region IDisposable Implementation

        /// <summary>
        /// A second call returns early. Setting the flag before ClosePort makes every later
        /// OpenPort call, such as one from an unmute, return without reopening.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            ClosePort();
        }

        #endregion

        public LiveSerialPort LivePort
        {
            get;
            private set;
        }

        public int BufferSize
        {
            get { return _bufferSize; }
            // Clamps to at least 1, so 0 or -5 becomes 1 and the read buffer is never empty.
            set { _bufferSize = (value < 1) ? 1 : value; }
        }

        internal bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            // Opens or closes even when the value does not change; OpenPort returns if the port is
            // already open, and ClosePort returns if there is no instance.
            set
            {
                _isEnabled = value;
                if (_isEnabled)
                {
                    OpenPort();
                }
                else
                {
                    ClosePort();
                }
            }
        }

        /// <summary>
        /// Dispatches on the attribute descriptor and casts the accessor to the value type of that
        /// attribute. Descriptors not listed here are ignored.
        /// </summary>
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
        {
            if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeBaudrate)
            {
                SetBaudrate(((AttributeAccessor<Topology.SerialBaudrate>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeDatabits)
            {
                SetDataBits(((AttributeAccessor<Topology.SerialDataBits>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeParity)
            {
                SetParity(((AttributeAccessor<Topology.SerialParity>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeStopbits)
            {
                SetStopBits(((AttributeAccessor<Topology.SerialStopBits>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeActive)
            {
                SetActive(((AttributeAccessor<bool>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributePort)
            {
                SetPortName(((AttributeAccessor<string>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeReadTimeout)
            {
                SetReadTimeout(((AttributeAccessor<int>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeWriteTimeout)
            {
                SetWriteTimeout(((AttributeAccessor<int>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeDtrEnable)
            {
                SetDtrEnable(((AttributeAccessor<bool>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeRtsMode)
            {
                SetRtsMode(((AttributeAccessor<Topology.SerialRtsMode>)attribute).Value);
            }
            else if (attribute.Descriptor == Topology.SerialBusInterfaceAttributes.AttributeXonXoff)
            {
                SetXonXOffHandshake(((AttributeAccessor<bool>)attribute).Value);
            }
        }

        public override bool SendData(
            int port,
            byte[] buffer,
            uint receiveTimeoutMs = 0,
            uint receiveWatermark = 0,
            uint maxQueueItems = 100)
        {
            // Returns false when no SerialPort exists or it is not open, for example while muted
            // or inactive.
            if (!IsActive())
            {
                return false;
            }

            try
            {
                // Data is written only when licensed; false comes back only if the port is closed
                // or Write throws, such as on a write timeout.
                if (IsLicensed())
                {
                    _serialPort.Write(buffer, 0, buffer.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports the real open state of the SerialPort, not the _isActive setting. An exception
        /// from IsOpen counts as closed.
        /// </summary>
        private bool IsActive()
        {
            if (_serialPort == null)
            {
                return false;
            }

            try
            {
                return _serialPort.IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each setter in this group follows the same pattern. The field is always updated, so a
        /// later OpenPort applies it, and it is pushed to the port only while the port is open. A
        /// failure is logged, and the field keeps the new value.
        /// </summary>
        private void SetBaudrate(Topology.SerialBaudrate value)
        {
            _baudRate = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.BaudRate = (int)_baudRate;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the serial baudrate: " + e.Message);
                }
            }
        }

        private void SetDataBits(Topology.SerialDataBits value)
        {
            _dataBits = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.DataBits = (int)_dataBits;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the number of data bis: " + e.Message);
                }
            }
        }

        private void SetParity(Topology.SerialParity value)
        {
            _parity = value;

            if (IsActive())
            {
                try
                {
                    // The cast to System.IO.Ports.Parity assumes the Topology enum values are
                    // numerically equal to those of Parity; the same holds for StopBits below.
                    _serialPort.Parity = (Parity)value;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the serial parity: " + e.Message);
                }
            }
        }

        private void SetStopBits(Topology.SerialStopBits value)
        {
            _stopBits = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.StopBits = (StopBits)value;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the number of stop bis: " + e.Message);
                }
            }
        }

        private void SetActive(bool value)
        {
            _isActive = value;

            // OpenPort still requires the live port to be unmuted and this object not to be
            // disposed.
            if (_isActive)
            {
                OpenPort();
            }
            else
            {
                ClosePort();
            }
        }

        private void SetPortName(string value)
        {
            string currentPortName = _portName;
            _portName = value;
            // The live port's name changes even when the port itself cannot be renamed.
            LivePort.SetName(_portName != null ? "Serial Port: " + _portName : null);

            if (IsActive())
            {
                try
                {
                    // The same instance is closed, renamed and reopened. Setting the current name
                    // again does nothing.
                    if (currentPortName != value)
                    {
                        _serialPort.Close();
                        _serialPort.PortName = value;
                        _serialPort.Open();
                    }
                }
                catch (Exception e)
                {
                    // An empty name makes the rename fail after Close has already run. ClosePort
                    // then drops the closed instance instead of logging the error.
                    if (string.IsNullOrEmpty(value))
                    {
                        ClosePort();
                    }
                    else
                    {
                        _log.Error("While changing the serial port name: " + e.Message);
                    }
                }
            }
            else
            {
                // When no port is open, a name change is a new chance to open one, for example
                // after a nonexistent port name is corrected.
                OpenPort();
            }
        }

        private void SetReadTimeout(int value)
        {
            _readTimeout = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.ReadTimeout = value;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the read timeout: " + e.Message);
                }
            }
        }

        private void SetWriteTimeout(int value)
        {
            _writeTimeout = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.WriteTimeout = value;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the write timeout: " + e.Message);
                }
            }
        }

        private void SetDtrEnable(bool value)
        {
            _dtrEnable = value;

            if (IsActive())
            {
                try
                {
                    _serialPort.DtrEnable = value;
                }
                catch (Exception e)
                {
                    _log.Error("While changing the DTR state: " + e.Message);
                }
            }
        }

        private void SetRtsMode(Topology.SerialRtsMode value)
        {
            _rtsMode = value;

            if (IsActive())
            {
                try
                {
                    // RTS mode and XOn/XOff both feed one Handshake setting, so each setter
                    // rebuilds it from both fields.
                    UpdateHandshakeMode();
                }
                catch (Exception e)
                {
                    _log.Error("While changing the RTS mode: " + e.Message);
                }
            }
        }

        private void SetXonXOffHandshake(bool value)
        {
            _xOnXOffHandshake = value;

            if (IsActive())
            {
                try
                {
                    UpdateHandshakeMode();
                }
                catch (Exception e)
                {
                    _log.Error("While changing the Handshake method: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Maps the RTS mode and the XOn/XOff flag onto Handshake and RtsEnable. An RtsMode value
        /// not handled here leaves both unchanged.
        /// </summary>
        private void UpdateHandshakeMode()
        {
            switch (_rtsMode)
            {
                case Topology.SerialRtsMode.Off:
                    // Handshake is set before RtsEnable because SerialPort throws when RtsEnable
                    // is assigned while Handshake uses RequestToSend, which a previous mode may
                    // have left in place.
                    _serialPort.Handshake = (_xOnXOffHandshake) ? Handshake.XOnXOff : Handshake.None;
                    _serialPort.RtsEnable = false;
                    break;
                case Topology.SerialRtsMode.On:
                    _serialPort.Handshake = (_xOnXOffHandshake) ? Handshake.XOnXOff : Handshake.None;
                    _serialPort.RtsEnable = true;
                    break;
                case Topology.SerialRtsMode.Handshake:
                    // Handshake first drops RTS flow control so that RtsEnable can be cleared,
                    // then the RTS-based handshake is selected, combined with XOn/XOff when that
                    // flag is set.
                    _serialPort.Handshake = (_xOnXOffHandshake) ? Handshake.XOnXOff : Handshake.None;
                    _serialPort.RtsEnable = false;
                    _serialPort.Handshake = (_xOnXOffHandshake) ? Handshake.RequestToSendXOnXOff : Handshake.RequestToSend;
                    break;
            }
        }

        private void OpenPort()
        {
            // Returns early when disposed, inactive, muted or already open, so the method can be
            // called repeatedly.
            if (_isDisposed || !_isActive || !_isEnabled || IsActive())
            {
                return;
            }

            try
            {
                if (_serialPort == null)
                {
                    _log.Info("Creating new serial port interface for " + _portName);
                    // The DataReceived handler is attached only when a new instance is created, so
                    // a reused instance is not subscribed twice.
                    _serialPort = new SerialPort(
                        _portName,
                        (int)_baudRate,
                        (Parity)_parity,
                        (int)_dataBits,
                        (StopBits)_stopBits)
                    {
                        ReadTimeout = _readTimeout,
                        WriteTimeout = _writeTimeout,
                        DtrEnable = _dtrEnable
                    };
                    _serialPort.DataReceived += HandleSerialPortDataReceived;
                }
                else
                {
                    _log.Info("Closing serial port interface for " + (_portName ?? "<port not set>"));
                    // A reused instance is closed and every cached setting is reapplied, so
                    // changes made while it was closed take effect.
                    _serialPort.Close();
                    _serialPort.PortName = _portName;
                    _serialPort.BaudRate = (int)_baudRate;
                    _serialPort.Parity = (Parity)_parity;
                    _serialPort.DataBits = (int)_dataBits;
                    _serialPort.StopBits = (StopBits)_stopBits;
                    _serialPort.ReadTimeout = _readTimeout;
                    _serialPort.WriteTimeout = _writeTimeout;
                    _serialPort.DtrEnable = _dtrEnable;
                }
                UpdateHandshakeMode();

                // Opens only when the name appears among the system's ports. Otherwise the
                // instance is kept closed, and the live port stays offline.
                if (SerialPort.GetPortNames().Contains(_portName))
                {
                    _log.Info("Opening serial port interface for " + (_portName ?? "<port not set>"));
                    _serialPort.Open();
                    // Online and available are set only after Open succeeds.
                    LivePort.SetOnline(true);
                    LivePort.SetAvailable(true);
                }
                else
                {
                    _log.Error(string.Format("Error opening serial port: port '{0}' does not exist.", _portName));
                }
            }
            catch (Exception e)
            {
                // Failures caused by a null or empty port name drop the instance quietly; other
                // failures are logged.
                if (string.IsNullOrEmpty(_portName))
                {
                    ClosePort();
                }
                else
                {
                    _log.Error("Error opening serial port: " + e.Message, e);
                }
            }
        }

        private void ClosePort()
        {
            if (_serialPort == null)
            {
                return;
            }

            _log.Info("Closing serial port interface for " + (_portName ?? "<port not set>"));

            // The live port is marked unavailable and offline before the SerialPort is closed.
            LivePort.SetAvailable(false);
            LivePort.SetOnline(false);

            _serialPort.Close();
            // Clearing the field makes the next OpenPort build a fresh instance from the current
            // fields.
            _serialPort = null;
        }

        private void HandleSerialPortDataReceived(
            object sender,
            System.IO.Ports.SerialDataReceivedEventArgs serialDataReceivedEventArgs)
        {
            // SerialPort raises DataReceived on a secondary thread, so the field is copied once;
            // ClosePort may set it to null while this handler runs.
            var serialPort = _serialPort;
            int bytesToRead;
            try
            {
                bytesToRead = serialPort != null ? serialPort.BytesToRead : 0;
            }
            catch (Exception)
            {
                bytesToRead = 0;
            }

            // Events with nothing to read, or of type Eof, raise nothing.
            if (bytesToRead > 0 &&
                serialDataReceivedEventArgs.EventType != SerialData.Eof)
            {
                // Each event gets a new array, so subscribers may keep the array they receive.
                var buffer = new byte[_bufferSize];
                int bytesRead = 0;
                try
                {
                    // Read returns at most BufferSize bytes. If it throws, bytesRead stays 0 and
                    // the zero-length copy below is raised.
                    bytesRead = serialPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException ex)
                {
                    _log.DebugFormat("Timeout while reading from local serial port: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    _log.DebugFormat("Unknown exception while reading from local serial port: {0}", ex.Message);
                }

                // With a 512-byte buffer, reading 20 bytes raises a 20-byte copy, and reading 512
                // bytes raises the buffer itself.
                if (bytesRead != buffer.Length)
                {
                    // truncate array to actual size or the bytes in the buffer will not
                    // be cleared.
                    var truncatedBuffer = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, truncatedBuffer, 0, bytesRead);

                    if (IsLicensed())
                    {
                        OnDataReceived(new Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs(0, truncatedBuffer, null));
                    }
                }
                else
                {
                    if (IsLicensed())
                    {
                        OnDataReceived(new Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs(0, buffer, null));
                    }
                }
            }
        }

        private void OnIsMutedChanged(object sender, bool mute)
        {
            // Acts only when the mute state differs from _isEnabled, so repeated notifications
            // with the same value do nothing.
            if (mute && _isEnabled)
            {
                _isEnabled = false;
                ClosePort();
            }
            else if (!mute && !_isEnabled)
            {
                _isEnabled = true;
                // Unmuting reopens the port only if it is also active and not disposed.
                OpenPort();
            }
        }

        private bool IsLicensed()
        {
            // The level is read on every call, so a license change affects the next send or
            // receive.
            var licenseLevel = _protectionService.LicenseLevel;
            // Any level other than NotLicensed counts as licensed.
            return licenseLevel != LicenseLevel.NotLicensed;
        }
    }
}
