/*
 * Keeps a TCP connection to a SymplTrace controller alive on a background thread that the
 * constructor starts. That thread connects to the configured address on port 4551 and reads into a
 * 32 KB buffer. It splits the buffer into frames of a six-byte header followed by a UTF-8 JSON
 * payload, raises MessageReceived for each frame, and reconnects after errors. Other threads call
 * SendMessage, which writes whole frames under a lock. They can also force a reconnect by changing
 * the address, by calling TriggerReconnect or by disposing. IsConnectedChanged is raised on
 * whichever thread changes the connection flag.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using log4net;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Handles the TCP connection to a SymplTrace device.
    /// </summary>
    internal sealed class SymplTraceConnection : IDisposable
    {
        /// <summary>
        /// Message header magic number
        /// </summary>
        private const ushort Magic = 21316;


        private readonly ILog _log = LogManager.GetLogger("Log", "SymplTrace");

        /// <summary>
        /// Ensures that a header and its payload from one caller are written back to back, not
        /// interleaved with another caller's frame.
        /// </summary>
        private readonly object _sendLock = new object();

        /// <summary>
        /// Runs ConnectionThreadProc for the whole lifetime of the instance.
        /// </summary>
        private readonly Thread _networkThread;

        private readonly LiveSymplTraceController _liveSymplTraceController;

        /// <summary>
        /// Read once at construction and again on every address change. Each connect attempt uses
        /// whatever value it holds at that moment.
        /// </summary>
        private IPAddress _ip;

        /// <summary>
        /// The client and stream are replaced on each connect attempt. Closing them from another
        /// thread makes the blocking Read in the thread throw, which ends the current connection.
        /// </summary>
        private TcpClient _tcpClient;

        private NetworkStream _networkStream;

        /// <summary>
        /// Volatile because it is written by the network thread, by the configuration-change
        /// handler, by TriggerReconnect and by Dispose.
        /// </summary>
        private volatile bool _isConnected;
        
        /// <summary>
        /// Marks a disconnect caused by an address change, so the thread's catch block skips
        /// logging and the five-second wait. It is reset at the start of each connection pass.
        /// </summary>
        private volatile bool _ipChanging;

        /// <summary>
        /// Whether the instance has been disposed.
        /// </summary>
        private volatile bool _isDisposed;




        /// <summary>
        /// Constructs an instance of the class.
        /// </summary>
        public SymplTraceConnection(LiveSymplTraceController liveSymplTraceController)
        {
            _liveSymplTraceController = liveSymplTraceController;

            // The initial address comes from the configuration. The subscription below keeps it
            // current afterwards.
            _ip = _liveSymplTraceController.DeviceConfiguration.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            _liveSymplTraceController.DeviceConfiguration.Changed += HandleLiveDeviceConfigurationChanged;

            _networkThread = new Thread(ConnectionThreadProc)
            {
                Name = "SymplTrace connection to " + liveSymplTraceController.Identifier
            };
            // The thread starts connecting immediately, possibly before the caller has subscribed
            // to any event.
            _networkThread.Start();
        }

        private void HandleLiveDeviceConfigurationChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            if (e.Value == SymplTraceControllerDeviceConfiguration.ReachableAddressProperty)
            {
                _ip = _liveSymplTraceController.DeviceConfiguration.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
                // The flag is set before the socket is closed, so the exception that the close
                // causes in the network thread is already seen as requested.
                _ipChanging = true;

                if (_isConnected)
                {
                    _isConnected = false;
                    IsConnectedChanged?.Invoke(this, new ValueEventArgs<bool>(false));
                }

                // Closing the stream unblocks the thread's Read. The thread then reconnects
                // straight away to the new address.
                _networkStream?.Dispose();
                _tcpClient?.Close();
            }
        }



        public void Dispose()
        {
            DoDispose();
        }
        private void DoDispose()
        {
            if (!_isDisposed)
            {
                // The flag is set first, so that the exception caused by closing the socket makes
                // the thread leave its loop instead of waiting five seconds to reconnect.
                _isDisposed = true;

                try
                {
                    _isConnected = false;

                    // Closing the stream unblocks a pending Read. Any exception from the close is
                    // swallowed.
                    _networkStream?.Dispose();
                    _tcpClient?.Close();
                }
                catch (Exception) { }

                // Waits at most one second. Dispose returns even if the thread has not finished by
                // then.
                _networkThread.Join(1000);
            }
        }


        /// <summary>
        /// Contains the name of the live device.
        /// </summary>
        public string Name => _liveSymplTraceController.Name;

        /// <summary>
        /// Determines whether the TCP connection is open.
        /// </summary>
        public bool IsConnected => _isConnected;


        /// <summary>
        /// Contains whether the TCP connection is muted.
        /// </summary>
        public bool IsMuted { get; set; }


        /// <summary>
        /// Raised when a message is received from the SymplTrace device.
        /// </summary>
        public event EventHandler<SymplTraceMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Raised when the connection state to the SymplTrace device changes.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> IsConnectedChanged;



        internal void SendMessage(SymplTraceMessageType messageType, JObject payload = null)
        {
            // Copy stream object
            var stream = _networkStream;
            // Messages are dropped silently when not connected; nothing is queued. The stream is
            // copied so that a reconnect replacing the field cannot switch streams partway through
            // a send. In the header, bytes 2 and 3 carry the message type low byte first, and
            // bytes 4 and 5 carry the payload length low byte first, so a 300-byte payload gives
            // 44 then 1. The length is cast to ushort, so only its low 16 bits are sent.
            if (_isConnected && (stream != null))
            {
                // Encode payload into bytes
                var payloadBytes = payload != null ? Encoding.UTF8.GetBytes(payload.ToString()) : null;

                // Create header
                var headerBytes = new byte[] {68, 83, (byte) messageType, (byte) ((ushort) messageType >> 8), (byte) (((ushort) (payloadBytes?.Length ?? 0)) & 255), (byte) (((ushort) (payloadBytes?.Length ?? 0)) >> 8), };

                // Send header and payload
                lock (_sendLock)
                {
                    try
                    {
                        stream.Write(headerBytes, 0, headerBytes.Length);
                        if (payloadBytes != null)
                            stream.Write(payloadBytes, 0, payloadBytes.Length);
                    }
                    catch (Exception)
                    {
                        // Closing the socket makes the receive thread's Read fail. That thread
                        // then reports the loss and reconnects.
                        _networkStream?.Dispose();
                        _tcpClient?.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Simulates a TCP connection loss, which will result in an immediate reconnect.
        /// </summary>
        internal void TriggerReconnect()
        {
            // Only clears the flag and raises the event. The receive loop exits once its current
            // Read returns, and the outer loop then reconnects without the five-second wait.
            if (_isConnected)
            {
                _isConnected = false;
                IsConnectedChanged?.Invoke(this, new ValueEventArgs<bool>(false));
            }
        }



        /// <summary>
        /// Each pass of the outer loop is one connection attempt. The inner loops read data and
        /// parse frames until an error, a mute, a cleared connection flag or disposal ends them.
        /// </summary>
        private void ConnectionThreadProc()
        {
            var receiveBufferUsed = 0;
            // Holds at most 32768 bytes. A frame whose header and payload together exceed this
            // cannot be held in full.
            var receiveBuffer = new byte[32 * 1024];

            while (!_isDisposed)
            {
                // Re-initialize network stream handling
                if (_isConnected)
                {
                    _isConnected = false;
                    IsConnectedChanged?.Invoke(this, new ValueEventArgs<bool>(false));
                }
                // The previous client and stream are closed at the start of every pass, whether
                // the last pass ended by an exception or normally.
                _networkStream?.Dispose();
                _tcpClient?.Close();

                _ipChanging = false;

                try
                {
                    // While muted, no connection is attempted and the thread polls once a second.
                    if (!IsMuted)
                    {
                        // Connect
                        _tcpClient = new TcpClient();
                        // Connect blocks until it succeeds or throws. A failure lands in the catch
                        // block and causes a five-second wait.
                        _tcpClient.Connect(_ip, 4551);
                        _networkStream = _tcpClient.GetStream();

                        // The flag is set before the event, so handlers that read IsConnected
                        // already see true.
                        _isConnected = true;
                        _log.Info($"Successfully connected to SymplTrace device {_liveSymplTraceController.Identifier} at {_ip}.");
                        IsConnectedChanged?.Invoke(this, new ValueEventArgs<bool>(true));

                        // Receive loop
                        while (_isConnected && !_isDisposed && !IsMuted)
                        {
                            // Receive data into buffer
                            var bytesRead = _networkStream.Read(receiveBuffer, receiveBufferUsed, receiveBuffer.Length - receiveBufferUsed);
                            // A zero-byte read means the peer closed the connection. Throwing
                            // sends it through the same catch path as other socket errors.
                            if (bytesRead == 0)
                                throw new IOException("Connection closed by remote host.");
                            // For example, with all 32768 bytes filled, a first frame that
                            // announces a 40000-byte payload needs 40006 bytes, so the whole
                            // buffer is discarded.
                            receiveBufferUsed += bytesRead;
                            // A full buffer is dropped only when its first frame cannot fit; complete
                            // frames in it are parsed below.
                            if (receiveBufferUsed == receiveBuffer.Length && BitConverter.ToUInt16(receiveBuffer, 4) + 6 > receiveBufferUsed)
                                receiveBufferUsed = 0;

                            // Parse messages in receive buffer
                            while ((receiveBufferUsed >= 6) && !_isDisposed)
                            {
                                var magic = BitConverter.ToUInt16(receiveBuffer, 0);
                                var messageType = (SymplTraceMessageType)BitConverter.ToUInt16(receiveBuffer, 2);
                                var payloadSize = BitConverter.ToUInt16(receiveBuffer, 4);
                                // With a wrong magic number, all buffered bytes are discarded.
                                // There is no scan forward for the next header.
                                if (magic != Magic)
                                    receiveBufferUsed = 0;
                                else if (receiveBufferUsed >= payloadSize + 6)
                                {
                                    // Any complete frame counts as a sign of life, even if its
                                    // payload fails to parse.
                                    _liveSymplTraceController.UpdateDeviceAlive();

                                    if (payloadSize > 0)
                                    {
                                        try
                                        {
                                            // The event is raised on this network thread. A parse
                                            // error or a handler exception is logged, and the
                                            // frame is still removed from the buffer.
                                            MessageReceived?.Invoke(this, new SymplTraceMessageReceivedEventArgs(messageType, JObject.Parse(Encoding.UTF8.GetString(receiveBuffer, 6, payloadSize))));
                                        }
                                        catch (Exception e)
                                        {
                                            _log.Error($"Unable to read data from SymplTrace device {_liveSymplTraceController.Identifier} at {_ip}: {e.Message}", e);
                                        }
                                    }
                                    else
                                        MessageReceived?.Invoke(this, new SymplTraceMessageReceivedEventArgs(messageType, null));

                                    // Moves the remaining bytes to the front of the buffer. For
                                    // example, with 100 bytes buffered and a first frame of 6 + 20
                                    // bytes, the remaining 74 bytes move to offset 0.
                                    Buffer.BlockCopy(receiveBuffer, 6 + payloadSize, receiveBuffer, 0, receiveBuffer.Length - (6 + payloadSize));
                                    receiveBufferUsed -= payloadSize + 6;
                                }
                                else
                                    break;
                            }
                        }
                    }
                    else
                        Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    // Was disconnect requested from code?
                    if (!_ipChanging)
                    {
                        // An exception after an address change is expected and is neither logged
                        // nor followed by a wait.
                        if (!_isDisposed)
                        {
                            // The connection flag tells a dropped connection (warning) apart from
                            // a failed connect attempt (error).
                            if (_isConnected)
                                _log.Warn($"Connection to SymplTrace device {_liveSymplTraceController.Identifier} at {_ip} was lost.", e);
                            else
                                _log.Error($"Unable to connect to SymplTrace device {_liveSymplTraceController.Identifier} at {_ip}.", e);
                        }
                        else
                            // Leave endless loop after dispose triggered
                            break;

                        // Wait till next reconnect; a lost connection is reported now, because the
                        // next pass sees the flag already cleared.
                        if (_isConnected)
                        {
                            _isConnected = false;
                            IsConnectedChanged?.Invoke(this, new ValueEventArgs<bool>(false));
                        }
                        // Waits five seconds before the next attempt. Dispose is not noticed until
                        // this wait ends.
                        Thread.Sleep(5000);
                    }
                }
            }
        }
    }
}
