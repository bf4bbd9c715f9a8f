/*
 * Keeps a TCP connection to a SymplTrace controller on a dedicated background thread, reconnecting
 * after failures, and exchanges length-prefixed JSON frames with it. The constructor reads the
 * reachable address from the controller's configuration and starts the thread running Run, which
 * connects to port 4551, reads frames into a fixed buffer and raises ResponseReceived for each
 * complete frame. SendData writes frames from callers' threads over the same stream, serialised by
 * syncRoot. Address changes, send failures and Dispose all close the current socket, which makes
 * the blocked read in Run fail and sends the loop back to reconnect or exit.
 * ConnectionStateChanged reports connects and disconnects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces.SymplTrace;
using log4net;
using Newtonsoft.Json.Linq;

namespace A
{
    internal sealed class SymplTraceControllerTcpCommunication : IDisposable
    {
        /// <summary>
        /// Runs Run for the object's whole lifetime; Shutdown waits up to one second for it to
        /// finish.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Thread communicationThread;
        /// <summary>
        /// Source of the configuration, identifier and name, and called once for each received
        /// frame.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TXY controller;
        /// <summary>
        /// Written by the configuration-change handler and read by Run on each connect attempt, so
        /// a new address takes effect at the next reconnect.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IPAddress reachableAddress;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Net.Sockets.TcpClient tcpClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NetworkStream stream;
        /// <summary>
        /// Shared between the communication thread and callers; SendData only writes while it is
        /// true.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile bool isConnected;
        /// <summary>
        /// Set before the socket is closed for an address change so the resulting read failure is
        /// neither logged nor followed by the retry delay.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile bool isAddressChanged;
        /// <summary>
        /// Set once by Shutdown; Run checks it before each connect and in its catch block to leave
        /// the loop.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile bool isDisposed;
        /// <summary>
        /// While true, Run makes no connection and polls once a second; an open connection ends
        /// only after the next read returns or fails.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isMuted;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<AXY> responseReceived;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ValueEventArgs<bool>> connectionStateChanged;
        /// <summary>
        /// Serialises writes in SendData so the header and body of concurrent sends are not
        /// interleaved on the stream.
        /// </summary>
        private readonly object syncRoot;
        private readonly ILog log;

        /// <summary>
        /// The thread is started last, after the address is read and the change handler attached,
        /// so Run starts on an initialised object.
        /// </summary>
        public SymplTraceControllerTcpCommunication(TXY controller)
        {
            syncRoot = new object();
            log = LogManager.GetLogger(typeof(SymplTraceControllerTcpCommunication));
            this.controller = controller;
            this.reachableAddress = this.controller.DeviceConfiguration.GetPropertyValue<IPAddress>(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            this.controller.DeviceConfiguration.Changed += new EventHandler<ValueEventArgs<PropertyDescriptorBase>>(this.OnDeviceConfigurationChanged);
            this.communicationThread = new Thread(new ThreadStart(this.Run))
            {
                Name = "SymplTraceControllerCommunication[" + controller.Identifier
            };
            this.communicationThread.Start();
        }

        /// <summary>
        /// Runs on whichever thread raises the configuration Changed event; only the reachable
        /// address property is acted on.
        /// </summary>
        private void OnDeviceConfigurationChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            if (e.Value != SymplTraceControllerDeviceConfiguration.ReachableAddressProperty)
                return;
            this.reachableAddress = this.controller.DeviceConfiguration.GetPropertyValue<IPAddress>(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            // The flag is set before the socket is closed so Run's catch block already sees it
            // when the blocked read fails.
            this.isAddressChanged = true;
            if (this.isConnected)
            {
                this.isConnected = false;
                this.connectionStateChanged?.Invoke((object)this, new ValueEventArgs<bool>(false));
            }
            // Closing the stream and client unblocks Run, which then reconnects immediately to the
            // new address.
            this.stream?.Dispose();
            this.tcpClient?.Close();
        }

        public void Dispose()
        {
            this.Shutdown();
        }

        private void Shutdown()
        {
            // Repeated calls return at once.
            if (this.isDisposed)
                return;
            // Marked disposed before closing so Run's catch block breaks out of the loop instead
            // of logging and retrying.
            this.isDisposed = true;
            try
            {
                this.isConnected = false;
                this.stream?.Dispose();
                this.tcpClient?.Close();
            }
            catch (Exception)
            {
            }
            // Waits at most one second; the method returns even if the thread is still running.
            this.communicationThread.Join(1000);
        }

        public string Name
        {
            [DebuggerNonUserCode] get
            {
                return this.controller.Name;
            }
        }

        public bool IsConnected
        {
            [DebuggerNonUserCode] get
            {
                return this.isConnected;
            }
        }

        public bool IsMuted
        {
            [DebuggerNonUserCode] get
            {
                return this.isMuted;
            }
            [DebuggerNonUserCode] set
            {
                this.isMuted = value;
            }
        }

        /// <summary>
        /// Lock-free subscription: the combined delegate is installed only if the field still holds
        /// the value it was built from, otherwise the loop retries with the newer value.
        /// </summary>
        public event EventHandler<AXY> ResponseReceived
        {
            [DebuggerNonUserCode] add
            {
                EventHandler<AXY> eventHandler = this.responseReceived;
                EventHandler<AXY> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<AXY> value_1 = (EventHandler<AXY>)Delegate.Combine(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref this.responseReceived, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
            [DebuggerNonUserCode] remove
            {
                EventHandler<AXY> eventHandler = this.responseReceived;
                EventHandler<AXY> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<AXY> value_1 = (EventHandler<AXY>)Delegate.Remove(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref this.responseReceived, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
        }

        /// <summary>
        /// Same compare-and-retry pattern as ResponseReceived.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> ConnectionStateChanged
        {
            [DebuggerNonUserCode] add
            {
                EventHandler<ValueEventArgs<bool>> eventHandler = this.connectionStateChanged;
                EventHandler<ValueEventArgs<bool>> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ValueEventArgs<bool>> value_1 = (EventHandler<ValueEventArgs<bool>>)Delegate.Combine(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref this.connectionStateChanged, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
            [DebuggerNonUserCode] remove
            {
                EventHandler<ValueEventArgs<bool>> eventHandler = this.connectionStateChanged;
                EventHandler<ValueEventArgs<bool>> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ValueEventArgs<bool>> value_1 = (EventHandler<ValueEventArgs<bool>>)Delegate.Remove(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref this.connectionStateChanged, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
        }

        /// <summary>
        /// Frames are a six-byte header (two marker bytes, then package type and payload length,
        /// each 16 bits low byte first) followed by the UTF-8 JSON text. For example, type 260 with
        /// a 300-byte payload gives header bytes 68, 83, 4, 1, 44, 1. Calls while disconnected are
        /// dropped silently.
        /// </summary>
        internal void SendData(IXY packageType, JObject data = null)
        {
            // Read once so the null check and both writes use the same stream even if Run replaces
            // the field meanwhile.
            NetworkStream networkStream = this.stream;
            if (!this.isConnected || networkStream == null)
                return;
            string s = data != null ? ((object)data).ToString() : null;
            byte[] bytes = (byte[]) null;
            // A null or empty document sends a header with length zero and no body.
            if (!string.IsNullOrEmpty(s))
                bytes = Encoding.UTF8.GetBytes(s);
            // The length is the UTF-8 byte count, not the character count.
            int length = bytes != null ? bytes.Length : 0;
            byte[] buffer = new byte[6]
            {
                68,
                83,
                (byte) ((uint) packageType & (uint) byte.MaxValue),
                (byte) ((uint) packageType >> 8),
                (byte) (length & (int) byte.MaxValue),
                (byte) (length >> 8)
            };
            lock (this.syncRoot)
            {
                try
                {
                    networkStream.Write(buffer, 0, buffer.Length);
                    if (bytes != null)
                        networkStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    // A failed write closes the socket so Run's pending read fails and the loop
                    // reconnects; the caller gets no exception.
                    this.stream?.Dispose();
                    this.tcpClient?.Close();
                }
            }
        }

        /// <summary>
        /// Raises the disconnected event only on an actual change from connected, so repeated calls
        /// do not repeat it.
        /// </summary>
        internal void SetDisconnected()
        {
            if (!this.isConnected)
                return;
            this.isConnected = false;
            this.connectionStateChanged?.Invoke((object)this, new ValueEventArgs<bool>(false));
        }

        /// <summary>
        /// Each pass of the outer loop first tears down any previous connection, raising
        /// disconnected if needed, then connects and reads until an exception, disposal or muting
        /// ends the inner loop.
        /// </summary>
        private void Run()
        {
            // Receive buffer; count is the number of unparsed bytes at its start, and every frame
            // being parsed begins at index zero.
            byte[] buffer = new byte[32768];
            int count = 0;
            while (!this.isDisposed)
            {
                if (this.isConnected)
                {
                    this.isConnected = false;
                    this.connectionStateChanged?.Invoke((object)this, new ValueEventArgs<bool>(false));
                }
                this.stream?.Dispose();
                this.tcpClient?.Close();
                // Cleared before the new attempt so only an address change during this connection
                // is treated as deliberate.
                this.isAddressChanged = false;
                try
                {
                    if (!IsMuted)
                    {
                        tcpClient = new System.Net.Sockets.TcpClient();
                        // Blocks this thread until the connection succeeds or throws; a throw
                        // lands in the catch block as a connect failure.
                        tcpClient.Connect(this.reachableAddress, 4551);
                        this.stream = this.tcpClient.GetStream();
                        // Bytes left over from a previous connection are discarded.
                        count = 0;
                        this.isConnected = true;
                        this.log.Info((object) string.Format("VideoEscalationControllerTcpComunication[{0}]: Connected to '{1}'", (object) this.controller.Identifier, (object) this.reachableAddress));
                        this.connectionStateChanged?.Invoke((object) this, new ValueEventArgs<bool>(true));
                        while (this.isConnected && !this.isDisposed && !IsMuted)
                        {
                            int read = this.stream.Read(buffer, count, buffer.Length - count);
                            // Zero bytes means the peer closed the connection; throwing routes it
                            // through the same lost-connection handling as other errors.
                            if (read == 0)
                                throw new IOException("The connection was closed by the remote side.");
                            count += read;
                            // If the buffer is full and the frame at its start needs more than the
                            // buffer holds, the whole buffer is dropped because that frame could
                            // never complete; a declared length of 40000 needs 40006 bytes against
                            // 32768.
                            if (count == buffer.Length && (int) BitConverter.ToUInt16(buffer, 4) + 6 > count)
                            {
                                count = 0;
                                continue;
                            }
                            // Parses as many complete frames as the buffered bytes contain; six
                            // header bytes are needed before a frame's length can be read.
                            while (count >= 6 && !this.isDisposed)
                            {
                                // BitConverter uses the machine byte order; on little-endian hosts
                                // this matches the low-byte-first layout that SendData writes.
                                ushort header = BitConverter.ToUInt16(buffer, 0);
                                IXY packageType = (IXY) BitConverter.ToUInt16(buffer, 2);
                                ushort length = BitConverter.ToUInt16(buffer, 4);
                                // 21316 is 68 + 83 × 256, the two marker bytes SendData writes. A
                                // mismatch drops every buffered byte and waits for new data.
                                if ((int) header != 21316)
                                {
                                    count = 0;
                                    break;
                                }
                                // Incomplete frame: keep the bytes and read more.
                                if (count < (int) length + 6)
                                    break;
                                // Called once per complete frame before it is dispatched,
                                // including frames whose JSON fails to parse.
                                this.controller.MY();
                                if (length > (ushort) 0)
                                {
                                    try
                                    {
                                        // Handlers run on the communication thread; an exception
                                        // thrown by a handler is caught here as well and logged as
                                        // malformed JSON.
                                        this.responseReceived?.Invoke((object)this, new AXY(packageType, JObject.Parse(Encoding.UTF8.GetString(buffer, 6, (int) length))));
                                    }
                                    catch (Exception ex)
                                    {
                                        this.log.Error((object) string.Format("VideoEscalationControllerTcpComunication[{0}]: The controller '{1}' sent a malformed JSON document", (object) this.controller.Identifier, (object) this.reachableAddress, (object) ex.Message), ex);
                                    }
                                }
                                else
                                    this.responseReceived?.Invoke((object) this, new AXY(packageType, (JObject) null));
                                // Shifts the remaining bytes to the front; with 50 bytes buffered
                                // and a 10-byte payload, 16 bytes are consumed and 34 remain at
                                // index zero.
                                Buffer.BlockCopy((Array) buffer, 6 + (int) length, (Array) buffer, 0, buffer.Length - 6 - (int) length);
                                count -= (int) length + 6;
                            }
                        }
                    }
                    else
                        Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // An address change closed the socket on purpose, so nothing is logged and the
                    // loop reconnects at once without the delay.
                    if (!this.isAddressChanged)
                    {
                        if (!this.isDisposed)
                        {
                            // isConnected still true means an established link failed; false means
                            // the connect attempt itself failed.
                            if (this.isConnected)
                                this.log?.Warn((object) string.Format("SymplTraceControllerCommunication[{0}]: The communication with the controller '{1}' was lost", (object) this.controller.Identifier, (object) this.reachableAddress), ex);
                            else
                                this.log?.Error((object) string.Format("SymplTraceControllerCommunication[{0}]: Cannot connect to the controller '{1}'", (object) this.controller.Identifier, (object) this.reachableAddress), ex);
                        }
                        else
                            break;
                        this.SetDisconnected();
                        // Retry delay after a failed or lost connection. The disconnected event
                        // has already been raised if needed.
                        Thread.Sleep(5000);
                    }
                }
            }
        }
    }
}
