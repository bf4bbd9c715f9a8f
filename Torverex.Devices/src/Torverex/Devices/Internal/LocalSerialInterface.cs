/*
 * Drives a System.IO.Ports.SerialPort for a live serial device. The constructor copies settings
 * from the device's single RS-232 bus interface into fields and then tries to open the port. A
 * port is opened only while the object is not disposed, the Active attribute is true and the live
 * port is not muted. Teardown closes the port, drops it and marks the live port neither
 * established nor functional. Attribute changes arrive through ApplyAttribute: each setter stores
 * its value in a field and pushes it to an open port, logging failures. The fields stay the source
 * that TryConnect uses to rebuild or reconfigure the port. Incoming bytes, read on SerialPort's
 * event thread, and outgoing writes pass through only while IsLicensed allows them.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Interfaces.Serial.Topology;
using log4net;
using SerialDataEventArgs = Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs;

namespace Torverex.Devices.Internal
{
    internal sealed class LocalSerialInterface :
            LiveDevice,
            IDisposable
    {
        private bool disposed;
        private readonly ILog log;
        private readonly IEnvironment environment;
        /// <summary>
        /// Size in bytes of the buffer allocated for each DataReceived event; kept at 1 or more by
        /// ReadBufferSize.
        /// </summary>
        private int readBufferSize = 512;
        /// <summary>
        /// Mirrors !LiveSerialPort.IsMuted; it is one of the three conditions TryConnect checks
        /// before opening.
        /// </summary>
        private bool isEnabled;
        private SerialPort serialPort;
        private SerialBaudrate portBaudrate = SerialBaudrate.Rate115200;
        private SerialDataBits portDataBits = SerialDataBits.Bits8;
        private SerialParity portParity;
        private SerialStopBits portStopBits = SerialStopBits.One;
        /// <summary>
        /// Defaults to false, so without an RS-232 bus interface the port is never opened until
        /// SetActive(true) arrives.
        /// </summary>
        private bool isActive;
        private string portName;
        /// <summary>
        /// Timeouts are in milliseconds and go straight to SerialPort; -1 equals
        /// SerialPort.InfiniteTimeout, so writes block until done.
        /// </summary>
        private int portReadTimeout = 500;
        private int portWriteTimeout = -1;
        private bool portDtrEnable;
        private SerialRtsMode portRtsMode;
        private bool portXonXoff;
        private readonly LiveSerialPort livePort;

        public LocalSerialInterface(ISystemDevice systemDevice, LiveSerialPort liveSerialPort)
                : base(systemDevice, liveSerialPort)
        {
            log = LogManager.GetLogger(typeof(LocalSerialInterface));

            environment = IoC.Get<IEnvironment>();

            livePort = liveSerialPort;
            // Must be set before TryConnect below, because a muted port is not opened.
            isEnabled = !liveSerialPort.IsMuted;
            liveSerialPort.MuteChanged += OnMuteChanged;

            // If the device has no RS-232 interface, the field defaults above remain and isActive
            // stays false.
            var serial = systemDevice.FindSoleInterface(SerialRs232BusInterface.Type);
            if (serial != null)
            {
                portBaudrate = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeBaudrate);
                portDataBits = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeDatabits);
                portParity = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeParity);
                portStopBits = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeStopbits);
                isActive = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeActive);
                portName = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributePort);
                portReadTimeout = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeReadTimeout);
                portWriteTimeout = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeWriteTimeout);
                portDtrEnable = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeDtrEnable);
                portRtsMode = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeRtsMode);
                portXonXoff = serial.GetAttributeValue(SerialBusInterfaceAttributes.AttributeXonXoff);
            }

            // The connected-device label is "COM" prefixed to the stored name, for example "3"
            // becomes "COM3"; it is null when no name is set.
            liveSerialPort.SetConnectedDevice(portName == null ? null : "COM" + portName);
            TryConnect();
        }

        /// <summary>
        /// Safe to call repeatedly; once disposed, TryConnect refuses to reopen even if Enabled or
        /// Active is set again.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            Teardown();
        }

        public LiveSerialPort LivePort
        {
            get { return livePort; }
        }

        public int ReadBufferSize
        {
            get { return readBufferSize; }

            // Values below 1 are clamped, for example 0 or -5 become 1, so the read buffer is
            // never empty.
            set { readBufferSize = value < 1 ? 1 : value; }
        }

        internal bool Enabled
        {
            get { return isEnabled; }

            // Unlike OnMuteChanged, this acts even when the value does not change: true retries
            // the connection (still subject to Active and disposal) and false closes and drops the
            // port.
            set
            {
                isEnabled = value;
                if (isEnabled)
                {
                    TryConnect();
                }
                else
                {
                    Teardown();
                }
            }
        }

        /// <summary>
        /// Picks the setter by reference comparison of the descriptor and casts the accessor to
        /// that descriptor's value type; a mismatched accessor type throws InvalidCastException,
        /// and unknown descriptors are ignored.
        /// </summary>
        public override void ApplyAttribute(IAttributeAccessorBase attributeAccessor)
        {
            if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeBaudrate)
            {
                SetBaudrate(((AttributeAccessor<SerialBaudrate>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeDatabits)
            {
                SetDataBits(((AttributeAccessor<SerialDataBits>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeParity)
            {
                SetParity(((AttributeAccessor<SerialParity>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeStopbits)
            {
                SetStopBits(((AttributeAccessor<SerialStopBits>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeActive)
            {
                SetActive(((AttributeAccessor<bool>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributePort)
            {
                SetPortName(((AttributeAccessor<string>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeReadTimeout)
            {
                SetReadTimeout(((AttributeAccessor<int>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeWriteTimeout)
            {
                SetWriteTimeout(((AttributeAccessor<int>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeDtrEnable)
            {
                SetDtrEnable(((AttributeAccessor<bool>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeRtsMode)
            {
                SetRtsMode(((AttributeAccessor<SerialRtsMode>)attributeAccessor).Value);
            }
            else if (attributeAccessor.Descriptor == SerialBusInterfaceAttributes.AttributeXonXoff)
            {
                SetXonXoff(((AttributeAccessor<bool>)attributeAccessor).Value);
            }
        }

        /// <summary>
        /// Returns false when the port is not open or Write throws, including on a write timeout.
        /// When the license check fails, nothing is written but true is still returned.
        /// </summary>
        public override bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0,
                uint receiveWatermark = 0,
                uint maxQueueItems = 100)
        {
            if (!TestForSerialPort())
            {
                return false;
            }

            try
            {
                if (IsLicensed())
                {
                    serialPort.Write(buffer, 0, buffer.Length);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True only when a port object exists and reports open; an exception from IsOpen counts as
        /// closed.
        /// </summary>
        private bool TestForSerialPort()
        {
            if (serialPort == null)
            {
                return false;
            }

            try
            {
                return serialPort.IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SetBaudrate(SerialBaudrate baudrate)
        {
            // Each setter stores the value first, so a later TryConnect uses it even when the port
            // is closed now or the live update throws.
            portBaudrate = baudrate;

            if (TestForSerialPort())
            {
                try
                {
                    // The enum's numeric value is passed as the rate in bits per second.
                    serialPort.BaudRate = (int)portBaudrate;
                }
                catch (Exception ex)
                {
                    log.Error("COM port baud rate failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetDataBits(SerialDataBits dataBits)
        {
            portDataBits = dataBits;

            if (TestForSerialPort())
            {
                try
                {
                    serialPort.DataBits = (int)portDataBits;
                }
                catch (Exception ex)
                {
                    log.Error("COM port data bits failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetParity(SerialParity parity)
        {
            portParity = parity;

            if (TestForSerialPort())
            {
                try
                {
                    // The cast maps by numeric value, so SerialParity members must share their
                    // values with System.IO.Ports.Parity; the same holds for StopBits below.
                    serialPort.Parity = (Parity)parity;
                }
                catch (Exception ex)
                {
                    log.Error("COM port parity failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetStopBits(SerialStopBits stopBits)
        {
            portStopBits = stopBits;

            if (TestForSerialPort())
            {
                try
                {
                    serialPort.StopBits = (StopBits)stopBits;
                }
                catch (Exception ex)
                {
                    log.Error("COM port stop bits failed to update after open: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// True attempts a connection (if enabled and not disposed); false tears down and discards
        /// the SerialPort object rather than just closing it.
        /// </summary>
        private void SetActive(bool active)
        {
            isActive = active;
            if (isActive)
            {
                TryConnect();
            }
            else
            {
                Teardown();
            }
        }

        /// <summary>
        /// The live port label is updated before anything else, whatever happens to the port. On an
        /// open port, only a real name change closes, renames and reopens it. On a closed port,
        /// TryConnect builds or reconfigures the port with the new name.
        /// </summary>
        private void SetPortName(string port)
        {
            var oldName = portName;
            portName = port;

            LivePort.SetConnectedDevice(portName == null ? null : "COM" + portName);

            if (TestForSerialPort())
            {
                try
                {
                    if (oldName != port)
                    {
                        // Close and reopen the port with the new name.
                        serialPort.Close();
                        serialPort.PortName = port;
                        serialPort.Open();
                    }
                }
                catch (Exception ex)
                {
                    // A null or empty name tears the port down. Any other failure marks the live
                    // port down but keeps the object, so a later TryConnect reconfigures and
                    // reopens it.
                    if (String.IsNullOrEmpty(port))
                    {
                        Teardown();
                    }
                    else
                    {
                        LivePort.SetEstablished(false);
                        LivePort.SetFunctional(false);
                        log.Error("COM port failed to update after open: " + ex.Message);
                    }
                }
            }
            else
            {
                TryConnect();
            }
        }

        private void SetReadTimeout(int readTimeout)
        {
            portReadTimeout = readTimeout;

            if (TestForSerialPort())
            {
                try
                {
                    serialPort.ReadTimeout = readTimeout;
                }
                catch (Exception ex)
                {
                    log.Error("COM port read timeout failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetWriteTimeout(int writeTimeout)
        {
            portWriteTimeout = writeTimeout;

            if (TestForSerialPort())
            {
                try
                {
                    serialPort.WriteTimeout = writeTimeout;
                }
                catch (Exception ex)
                {
                    log.Error("COM port write timeout failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetDtrEnable(bool dtrEnabled)
        {
            portDtrEnable = dtrEnabled;

            if (TestForSerialPort())
            {
                try
                {
                    serialPort.DtrEnable = dtrEnabled;
                }
                catch (Exception ex)
                {
                    log.Error("COM port Dtr enable failed to update after open: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// RTS mode and XON/XOFF both feed the single Handshake property, so both setters go
        /// through ApplyHandshake.
        /// </summary>
        private void SetRtsMode(SerialRtsMode rtsMode)
        {
            portRtsMode = rtsMode;

            if (TestForSerialPort())
            {
                try
                {
                    ApplyHandshake();
                }
                catch (Exception ex)
                {
                    log.Error("COM port RTS mode failed to update after open: " + ex.Message);
                }
            }
        }

        private void SetXonXoff(bool enableXonXoff)
        {
            portXonXoff = enableXonXoff;

            if (TestForSerialPort())
            {
                try
                {
                    ApplyHandshake();
                }
                catch (Exception ex)
                {
                    log.Error("COM port RTS mode failed to update after open: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Derives Handshake and RtsEnable from portRtsMode and portXonXoff. For example, Handshake
        /// mode with XON/XOFF on yields RequestToSendXOnXOff. SerialPort throws
        /// InvalidOperationException when RtsEnable is set while Handshake is an RTS variant, so
        /// each case first sets a non-RTS handshake. In Handshake mode, RTS is cleared before the
        /// RTS handshake is applied. Any other enum value leaves both properties unchanged.
        /// </summary>
        private void ApplyHandshake()
        {
            switch (portRtsMode)
            {
                case SerialRtsMode.Off:
                    serialPort.Handshake = portXonXoff ? Handshake.XOnXOff : Handshake.None;
                    serialPort.RtsEnable = false;
                    break;
                case SerialRtsMode.On:
                    serialPort.Handshake = portXonXoff ? Handshake.XOnXOff : Handshake.None;
                    serialPort.RtsEnable = true;
                    break;
                case SerialRtsMode.Handshake:
                    serialPort.Handshake = portXonXoff ? Handshake.XOnXOff : Handshake.None;
                    serialPort.RtsEnable = false;
                    serialPort.Handshake = portXonXoff ? Handshake.RequestToSendXOnXOff : Handshake.RequestToSend;
                    break;
            }
        }

        private void TryConnect()
        {
            // Returns early if disposed, inactive, muted or already open, so repeated calls do not
            // reopen a working port.
            if (disposed || !isActive || !isEnabled || TestForSerialPort())
            {
                return;
            }

            try
            {
                // A new port subscribes HandledataReceived exactly once. A reused port keeps its
                // subscription, so the handler is not attached twice.
                if (serialPort == null)
                {
                    log.Info("Opening port " + portName);
                    serialPort = new SerialPort(portName, (int)portBaudrate, (Parity)portParity, (int)portDataBits, (StopBits)portStopBits)
                    {
                        ReadTimeout = portReadTimeout,
                        WriteTimeout = portWriteTimeout,
                        DtrEnable = portDtrEnable
                    };
                    serialPort.DataReceived += HandledataReceived;
                }
                else
                {
                    log.Info("Closing port " + (portName ?? "N/A"));
                    // A reused port is closed first, then every stored setting is reapplied, so it
                    // picks up changes made while it was closed.
                    serialPort.Close();
                    serialPort.PortName = portName;
                    serialPort.BaudRate = (int)portBaudrate;
                    serialPort.Parity = (Parity)portParity;
                    serialPort.DataBits = (int)portDataBits;
                    serialPort.StopBits = (StopBits)portStopBits;
                    serialPort.ReadTimeout = portReadTimeout;
                    serialPort.WriteTimeout = portWriteTimeout;
                    serialPort.DtrEnable = portDtrEnable;
                }

                ApplyHandshake();

                // Opens only when portName exactly matches a name reported by the system.
                // Otherwise it only logs and leaves the port object created but closed, with the
                // live state unchanged.
                if (SerialPort.GetPortNames().Contains(portName))
                {
                    log.Info("Port " + (portName ?? "N/A") + " Exists");
                    serialPort.Open();
                    // Marked functional before established; Teardown clears them in the opposite
                    // order.
                    LivePort.SetFunctional(true);
                    LivePort.SetEstablished(true);
                }
                else
                {
                    log.Error("Port " + portName + " Does Not Exist, can't connect.");
                }
            }
            catch (Exception ex)
            {
                // With a null or empty name any existing port object is discarded. Otherwise the
                // object is kept so the next attempt can reconfigure it.
                if (String.IsNullOrEmpty(portName))
                {
                    Teardown();
                }
                else
                {
                    log.Error("Could not open serial port: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Does nothing without a port object. Nulling the field makes the next TryConnect build a
        /// fresh SerialPort with the current fields.
        /// </summary>
        private void Teardown()
        {
            if (serialPort == null)
            {
                return;
            }

            log.Info("Closing port " + (portName ?? "N/A"));
            LivePort.SetEstablished(false);
            LivePort.SetFunctional(false);

            serialPort.Close();
            serialPort = null;
        }

        /// <summary>
        /// Runs on SerialPort's event thread. The field is copied into a local variable so that a
        /// concurrent Teardown setting it to null cannot cause a null dereference between the
        /// checks and the read.
        /// </summary>
        private void HandledataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = serialPort;
            int bytesToRead;
            try
            {
                bytesToRead = port == null ? 0 : port.BytesToRead;
            }
            catch (Exception)
            {
                return;
            }

            // EOF notifications are skipped even when bytes are pending.
            if (bytesToRead > 0 && e.EventType != SerialData.Eof)
            {
                var tempBuffer = new byte[readBufferSize];

                var numBytesRead = 0;
                try
                {
                    // A read exception leaves numBytesRead at 0, so an empty array is still raised
                    // when licensed.
                    numBytesRead = port.Read(tempBuffer, 0, tempBuffer.Length);
                }
                catch (TimeoutException ex)
                {
                    log.DebugFormat("Tried to read more serial data than was available: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    log.DebugFormat("Unhandled exception while reading data from the serial port: {0}", ex.Message);
                }
                
                // A short read is copied into an exact-size array, for example 20 bytes read into
                // a 512-byte buffer yields a 20-byte array. A read that fills the buffer passes
                // the buffer itself. The event always reports port 0.
                if (numBytesRead != tempBuffer.Length)
                {
                    var actualBuffer = new byte[numBytesRead];
                    Buffer.BlockCopy(tempBuffer, 0, actualBuffer, 0, numBytesRead);

                    if (IsLicensed())
                    {
                        RaiseSerialDataReceived(new SerialDataEventArgs(0, actualBuffer, null));
                        return;
                    }
                }
                else if (IsLicensed())
                {
                    RaiseSerialDataReceived(new SerialDataEventArgs(0, tempBuffer, null));
                }
            }
        }

        private void OnMuteChanged(object sender, bool isMuted)
        {
            // Acts only on real transitions, so repeated events with the same mute state neither
            // tear down nor reconnect.
            if (isMuted && isEnabled)
            {
                isEnabled = false;
                Teardown();
            }
            else if (!isMuted && !isEnabled)
            {
                isEnabled = true;
                TryConnect();
            }
        }

        private bool IsLicensed()
        {
            // Every license level except None and NoneSourceCode allows data to be sent and
            // received.
            return environment.LicenseLevel != LicenseLevel.NoneSourceCode 
                    && environment.LicenseLevel != LicenseLevel.None;
        }
    }
}
