using System;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Impl.Transports
{
    /// <summary>
    ///     Tcp device wrapper for TCP/IP transport.
    /// </summary>
    internal sealed class WireBinding : IDisposable
    {
        private static ushort _sequenceNumber;

        /// <summary>
        /// This background thread owns connecting, reading and reconnecting, and it runs until
        /// Shutdown.
        /// </summary>
        private readonly Thread clientThread;

        private readonly ITransportLink controller;

        private System.Net.IPAddress serviceIPAddress;

        private System.Net.Sockets.TcpClient tcpClient;

        private System.Net.Sockets.NetworkStream tcpStream;

        /// <summary>
        /// Serializes writes so that a header and its payload from two senders cannot interleave on
        /// the stream.
        /// </summary>
        private readonly object lockObject = new object();

        private readonly log4net.ILog log =
            log4net.LogManager.GetLogger(StringResources.Get(7980), StringResources.Get(39308));

        /// <summary>
        /// These flags are written by both the client thread and caller threads, which is why they
        /// are volatile.
        /// </summary>
        private volatile bool clientReady;

        /// <summary>
        /// Set when the address changes, so the exception that follows the deliberate socket close
        /// is not logged and the loop retries without the 5-second pause.
        /// </summary>
        private volatile bool clientRequest;

        private volatile bool clientShuttingDown;
        
        private bool muted;

        public WireBinding(ITransportLink controller)
        {
            this.controller = controller;
            // The address is read once here and then again on every change of the
            // reachable-address property.
            serviceIPAddress = this.controller.DeviceConfiguration.GetPropertyValue<System.Net.IPAddress>(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            
            // The subscription is made before the thread starts, so an address change can never be
            // missed once connecting begins.
            this.controller.DeviceConfiguration.Changed += ControllerOnConfigurationChanged;
            clientThread = new Thread(RunClientLoop)
            {
                Name = StringResources.Get(39329) + controller.Identifier
            };
            clientThread.Start();
        }

        private void ControllerOnConfigurationChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            if (e.Value == SymplTraceControllerDeviceConfiguration.ReachableAddressProperty)
            {
                serviceIPAddress = this.controller.DeviceConfiguration.GetPropertyValue<System.Net.IPAddress>(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
                // The flag must be set before the socket is closed, so the client loop treats the
                // resulting read failure as a requested reconnect.
                clientRequest = true;
                if (clientReady)
                {
                    clientReady = false;
                    ControllerReachabilityChanged?.Invoke(this, new ValueEventArgs<bool>(false));
                }

                // Closing the socket unblocks the pending Read or Connect, and the loop then
                // reconnects to the new address.
                tcpStream?.Dispose();
                tcpClient?.Close();
            }
        }

        public void Dispose()
        {
            Shutdown();
        }

        private void Shutdown()
        {
            // The guard makes repeated Dispose calls no-ops.
            if (!clientShuttingDown)
            {
                clientShuttingDown = true;
                try
                {
                    clientReady = false;
                    tcpStream?.Dispose();
                    tcpClient?.Close();
                }
                catch (Exception)
                {
                    // Do nothing
                }

                // The wait is bounded to 1 second, so Dispose returns even if the thread is stuck,
                // for example in Connect.
                clientThread.Join(1000);
            }
        }

        public string Name
        {
            get { return controller.Name; }
        }

        public bool IsConnected
        {
            get { return clientReady; }
        }

        public bool IsMuted
        {
            get { return muted; }
            set { muted = value; }
        }

        public event System.EventHandler<MessageEventArgs> ReceivedMessage;

        public event System.EventHandler<ValueEventArgs<bool>> ControllerReachabilityChanged;

        internal void Send(MessageType messageType, Newtonsoft.Json.Linq.JObject data = null)
        {
            // The stream is copied to a local so that a concurrent reconnect swapping the field
            // cannot change it mid-send.
            System.Net.Sockets.NetworkStream tcpStream = this.tcpStream;
            if (clientReady && tcpStream != null)
            {
                // A null or empty JObject text sends a header-only message with length 0.
                string text = data != null ? ((object) data).ToString() : null;
                byte[] payload = null;
                if (!string.IsNullOrEmpty(text))
                {
                    payload = System.Text.Encoding.UTF8.GetBytes(text);
                }

                var length = ((payload != null) ? payload.Length : 0);
                // The 6-byte header is little-endian: bytes 68, 83 read back as 21316, the magic
                // the receive loop checks. Type and length follow, low byte first. Lengths above
                // 65535 lose their high bits.
                var header = new byte[]
                {
                    68, 83, (byte) ((ushort) messageType & 255), (byte) ((ushort) messageType >> 8)
                    , (byte) (length & 255), (byte) (length >> 8)
                };
                lock (lockObject)
                {
                    try
                    {
                        tcpStream.Write(header, 0, header.Length);
                        if (payload != null)
                        {
                            tcpStream.Write(payload, 0, payload.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // On a write failure the connection is closed, so the client loop notices
                        // and reconnects.
                        this.tcpStream?.Dispose();
                        tcpClient?.Close();
                    }
                }
            }
        }

        /// <summary>
        ///     Marks this device as unreachable.
        /// </summary>
        internal void MarkUnreachable()
        {
            // The event is raised only on a change from reachable, so repeated calls do not repeat
            // the notification.
            if (clientReady)
            {
                clientReady = false;
                ControllerReachabilityChanged?.Invoke(this, new ValueEventArgs<bool>(false));
            }
        }

        /// <summary>
        ///     The receive thread.
        /// </summary>
        private void RunClientLoop()
        {
            // The buffer holds partial frames across reads. Its size bounds a single message at
            // 32768 minus the 6 header bytes.
            byte[] buffer = new byte[32768];
            var count = 0;
            while (!clientShuttingDown)
            {
                // Each pass starts by tearing down any previous connection and reporting
                // unreachable once.
                if (clientReady)
                {
                    clientReady = false;
                    ControllerReachabilityChanged?.Invoke(this, new ValueEventArgs<bool>(false));
                }

                tcpStream?.Dispose();
                tcpClient?.Close();
                clientRequest = false;
                count = 0;
                try
                {
                    // While muted, the loop does not connect and polls once a second instead.
                    if (!IsMuted)
                    {
                        tcpClient = new System.Net.Sockets.TcpClient();
                        // Connects to port 4551 on the configured address. This blocks until it
                        // succeeds or throws.
                        tcpClient.Connect(serviceIPAddress, 4551);
                        tcpStream = tcpClient.GetStream();
                        clientReady = true;
                        log.Info(string.Format(StringResources.Get(38874), controller.Identifier, serviceIPAddress));
                        ControllerReachabilityChanged?.Invoke(this, new ValueEventArgs<bool>(true));
                        while (clientReady && !clientShuttingDown && !IsMuted)
                        {
                            var read = tcpStream.Read(buffer, count, buffer.Length - count);
                            // Zero bytes means the peer closed the connection, so the loop leaves
                            // and reconnects.
                            if (read == 0)
                            {
                                break;
                            }

                            count += read;
                            // A full buffer without a complete frame is discarded entirely, so
                            // oversized messages are dropped.
                            if (count == buffer.Length && BitConverter.ToUInt16(buffer, 4) + 6 > count)
                            {
                                count = 0;
                                continue;
                            }

                            while (count >= 6 && !clientShuttingDown)
                            {
                                var magic = BitConverter.ToUInt16(buffer, 0);
                                var messageType = (MessageType) BitConverter.ToUInt16(buffer, 2);
                                var length = BitConverter.ToUInt16(buffer, 4);
                                // A wrong magic value means the stream is out of sync. All
                                // buffered bytes are dropped rather than searched for the next
                                // header.
                                if (magic != 21316)
                                {
                                    count = 0;
                                    break;
                                }

                                // The loop waits for more data until the whole payload of 6 plus
                                // length bytes is present.
                                if (count < length + 6)
                                {
                                    break;
                                }

                                // Any complete, well-formed frame counts as a sign of life, even
                                // one whose JSON fails to parse.
                                this.controller.MarkAlive();
                                if (length > 0)
                                {
                                    // A parse or handler failure is logged, and the frame is still
                                    // consumed so the loop keeps going.
                                    try
                                    {
                                        ReceivedMessage?.Invoke(this,
                                            new MessageEventArgs(messageType,
                                                Newtonsoft.Json.Linq.JObject.Parse(
                                                    System.Text.Encoding.UTF8.GetString(buffer,
                                                        6, (int) length))));
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error(string.Format(StringResources.Get(38985), controller.Identifier,
                                            serviceIPAddress, ex.Message), ex);
                                    }
                                }
                                else
                                {
                                    ReceivedMessage?.Invoke(this, new MessageEventArgs(messageType, null));
                                }

                                // The consumed frame is shifted out, so the next frame starts at
                                // offset 0. For example, a 10-byte payload removes 16 bytes.
                                System.Buffer.BlockCopy(buffer, 6 + (int) length, buffer, 0,
                                    buffer.Length - 6 - (int) length);
                                count -= (int) (length + 6);
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions caused by an address change are expected and are not logged, and
                    // the reconnect is immediate.
                    if (!clientRequest)
                    {
                        if (!clientShuttingDown)
                        {
                            // A failure on a live link is a warning, while a failure to connect is
                            // an error.
                            if (clientReady)
                            {
                                log.Warn(string.Format(StringResources.Get(39102), controller.Identifier,
                                    serviceIPAddress), ex);
                            }
                            else
                            {
                                log.Error(string.Format(StringResources.Get(39207), controller.Identifier,
                                    serviceIPAddress), ex);
                            }

                            clientReady = false;
                            // The loop waits 5 seconds before the next connection attempt.
                            Thread.Sleep(5000);
                        }
                        else
                        {
                            // During shutdown the exception comes from the socket closing in
                            // Shutdown, so the thread ends here.
                            break;
                        }
                    }
                }
            }
        }
    }
}
