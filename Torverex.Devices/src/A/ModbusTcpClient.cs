/*
 * Runs a Modbus TCP client over one socket with two long-running tasks. Send queues a request and
 * signals an event. The send loop dequeues it, records it as pending under its transaction
 * identifier with a 1500 ms timer, and writes it. The receive loop reads header and data, matches
 * the reply by transaction identifier and raises ResponseReceived. A timer that fires first raises
 * ResponseReceived with a response built from the request alone. A closed socket raises
 * ConnectionLost and stops both loops; Connect must succeed before Send accepts anything.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace A
{
    internal sealed class ModbusTcpClient : IDisposable
    {
        private Task sendTask;
        private Task receiveTask;
        private Socket socket;
        private CancellationTokenSource cancellationSource;
        /// <summary>
        /// Created once and reused across reconnects, since Disconnect only resets the events and
        /// Dispose closes them.
        /// </summary>
        private readonly WorkerEvents events = new WorkerEvents();
        /// <summary>
        /// Replaced with a new queue on each connect and set to null by Disconnect, so requests
        /// queued for an old connection are discarded.
        /// </summary>
        private ConcurrentQueue<ModbusRequest> commandQueue;
        /// <summary>
        /// Keyed by transaction identifier. Removing an entry is how the receive loop and the
        /// timeout race to report a request, and only the caller whose TryRemove succeeds raises
        /// ResponseReceived.
        /// </summary>
        private readonly ConcurrentDictionary<UInt16, PendingRequest> pendingRequests = new ConcurrentDictionary<UInt16, PendingRequest>();
        /// <summary>
        /// Volatile because the loops, timer callbacks and callers read it from different threads;
        /// both loops run only while it is true.
        /// </summary>
        private volatile bool connected;
        private bool disposed;
        public ModbusTcpClient() { }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disconnect runs before the events are disposed, since it resets them; a second call does
        /// nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                Disconnect();
                events.Dispose();
            }
            disposed = true;
        }
        public bool IsConnected => connected;
        public event EventHandler<ModbusResponseEventArgs> ResponseReceived;
        public event EventHandler ConnectionLost;
        /// <summary>
        /// Blocks on ConnectAsync, which catches its own exceptions, so failure comes back as false
        /// rather than as a thrown error.
        /// </summary>
        public bool Connect(IPEndPoint endPoint)
        {
            var task = ConnectAsync(endPoint);
            task.Wait();
            return task.Result;
        }
        public bool Connect(string address, int port)
        {
            var task = ConnectAsync(address, port);
            task.Wait();
            return task.Result;
        }
        public async Task<bool> ConnectAsync(IPEndPoint endPoint)
        {
            try
            {
                // Tears down any earlier connection first, so calling this again replaces the
                // socket and both loops instead of running two sets.
                Disconnect();
                socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                // A zero-timeout linger makes Close reset the connection at once instead of
                // waiting for unsent data.
                socket.LingerState = new LingerOption(true, 0);
                // Disables Nagle's algorithm so small request frames go out without delay.
                socket.NoDelay = true;
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                await socket.ConnectTaskAsync(endPoint).ConfigureAwait(false);
                // Set before the loops start, because each loop exits at once while IsConnected is
                // false.
                connected = socket.Connected;
                commandQueue = new ConcurrentQueue<ModbusRequest>();
                cancellationSource = new CancellationTokenSource();
                var token = cancellationSource.Token;
                // Both loops share one token, which Disconnect cancels.
                sendTask = Task.Factory.StartNew(() => SendLoop(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                receiveTask = Task.Factory.StartNew(() => ReceiveLoop(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception)
            {
                // Any failure, a refused connection included, leaves the client reset, so the
                // method returns false.
                Disconnect();
            }
            return connected;
        }
        /// <summary>
        /// IPAddress.Parse accepts only literal addresses, not host names. A bad address also drops
        /// any current connection and returns false.
        /// </summary>
        public async Task<bool> ConnectAsync(string address, int port)
        {
            IPEndPoint endPoint;
            try
            {
                endPoint = new IPEndPoint(IPAddress.Parse(address), port);
            }
            catch
            (Exception)
            {
                Disconnect();
                return false;
            }
            return await ConnectAsync(endPoint).ConfigureAwait(false);
        }
        /// <summary>
        /// Can be called any number of times. Each step checks for null, errors are swallowed, and
        /// the finally block always resets the connection state.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (cancellationSource != null)
                {
                    // Cancelling signals the token's wait handle, which is one of the handles the
                    // send loop waits on.
                    cancellationSource.Cancel();
                    cancellationSource.Dispose();
                }
                if (sendTask != null)
                {
                    sendTask.Wait();
                    sendTask.Dispose();
                }
                if (receiveTask != null)
                {
                    receiveTask.Wait();
                    receiveTask.Dispose();
                }
                if (socket != null)
                {
                    try
                    {
                        // Shutdown throws when the socket is not connected; that is ignored so
                        // Close still runs.
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException) { }
                    socket.Close();
                }
            }
            catch { }
            finally
            {
                cancellationSource = null;
                sendTask = null;
                receiveTask = null;
                socket = null;
                commandQueue = null;
                connected = false;
                // A timer of a dropped request that still fires finds no entry for TryRemove and
                // raises nothing.
                pendingRequests.Clear();
                // Clears ExitTaskEvent, a manual-reset event, so the next connection's send loop
                // does not stop at its first wait.
                events.ResetAll();
            }
        }
        /// <summary>
        /// Returns false while not connected. Otherwise the request is only queued, and its reply
        /// or timeout arrives later through ResponseReceived.
        /// </summary>
        public bool Send(ModbusRequest command)
        {
            if (!IsConnected)
                return false;
            commandQueue.Enqueue(command);
            events.CommandAddedEvent.Set();
            return true;
        }
        /// <summary>
        /// Waits on the command, exit and cancellation handles in that order. WaitAny returns the
        /// lowest signalled index, so a queued command is served before an exit seen at the same
        /// moment.
        /// </summary>
        private async Task SendLoop(CancellationToken token)
        {
            var eventArray = events.EventArray;
            var handleList = new System.Collections.Generic.List<WaitHandle>(eventArray) { token.WaitHandle };
            var handles = handleList.ToArray();
            while (!token.IsCancellationRequested && IsConnected)
            {
                try
                {
                    // OnConnectionLost clears connected and sets ExitTaskEvent, so the wait below
                    // returns and the loop condition ends the loop.
                    if (!IsSocketAlive() && connected)
                        OnConnectionLost();
                    var index = WaitHandle.WaitAny(handles);
                    if ((index >= 0) && (index < handles.Length) && (handles[index] == events.CommandAddedEvent))
                    {
                        // A request that fails IsValidCommand is dequeued and dropped with neither
                        // reply nor timeout.
                        if ((commandQueue.TryDequeue(out var command)) && (command.IsValidCommand))
                        {
                            var bytes = command.GetBytes();
                            // A request is recorded as pending before it is sent, so a reply that
                            // arrives before the send completes still finds it; a request of which
                            // no byte was sent is dropped again and never times out.
                            // TryAdd ignores a duplicate transaction identifier, so a second
                            // request with the same number gets no timeout or reply.
                            var pending = new PendingRequest(command, new PendingRequestTimeoutHandler(OnRequestTimeout), 1500);
                            if (!pendingRequests.TryAdd(command.TransactionIdentifier, pending))
                                pending.Dispose();
                            var sent = await socket.SendTaskAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                            // The key-and-value overload removes the entry only if it still holds
                            // this same PendingRequest, so a reply or timeout that already took it
                            // is left alone.
                            if ((sent <= 0) && pendingRequests.TryRemove(new System.Collections.Generic.KeyValuePair<UInt16, PendingRequest>(command.TransactionIdentifier, pending)))
                                pending.Dispose();
                        }
                        command = null;
                    }
                    else if ((handles[index] == events.ExitTaskEvent) || (token.IsCancellationRequested))
                        break;
                }
                catch (SocketException)
                {
                    // A socket error while sending counts as a lost connection and ends the loop;
                    // any other error is ignored and the loop goes on.
                    OnConnectionLost();
                    break;
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Reads one frame at a time into a buffer sized for the header plus 252 data bytes, which
        /// is the 253-byte PDU limit less the function code the header already holds.
        /// </summary>
        private async Task ReceiveLoop(CancellationToken token)
        {
            var headerSize = Marshal.SizeOf(typeof(ModbusHeader));
            const int maxPduLength = 253;
            const int maxDataLength = maxPduLength - 1;
            var buffer = new byte[headerSize + maxDataLength];
            while (!token.IsCancellationRequested && IsConnected)
            {
                try
                {
                    // When the peer has closed, this marks the connection lost and the loop
                    // condition then stops the loop; a short read below returns here to be
                    // checked.
                    if (!IsSocketAlive() && connected)
                        OnConnectionLost();
                    var headerBytes = await socket.ReceiveTaskAsync(buffer, 0, headerSize).ConfigureAwait(false);
                    // TCP may deliver a frame in several segments, so reading goes on until the
                    // header is complete or the peer closes.
                    for (var read = headerBytes; (read > 0) && (headerBytes < headerSize); headerBytes += read)
                        read = await socket.ReceiveTaskAsync(buffer, headerBytes, headerSize - headerBytes).ConfigureAwait(false);
                    // An incomplete header means the peer closed mid-frame, which the liveness
                    // check on the next pass detects.
                    if (headerBytes != headerSize)
                        continue;
                    var header = ModbusHeader.Parse(buffer);
                    if (header == null)
                        continue;
                    // Length counts the unit identifier and function code, both already in the
                    // header; for example, Length 7 leaves 5 data bytes.
                    var dataLength = header.Length - 2;
                    // Only 0 to 252 data bytes fit the buffer.
                    if ((dataLength < 0) || (dataLength > maxDataLength))
                        continue;
                    var dataBytes = await socket.ReceiveTaskAsync(buffer, headerSize, dataLength).ConfigureAwait(false);
                    // Likewise the data is read until all of it has arrived; only a closed peer
                    // leaves it short.
                    for (var read = dataBytes; (read > 0) && (dataBytes < dataLength); dataBytes += read)
                        read = await socket.ReceiveTaskAsync(buffer, headerSize + dataBytes, dataLength - dataBytes).ConfigureAwait(false);
                    if (dataBytes != dataLength)
                        continue;
                    // Parses the header again from the same buffer. It copies only dataLength
                    // bytes, so bytes left over from a longer earlier frame are ignored.
                    var response = ModbusResponse.Parse(buffer);
                    PendingRequest pending;
                    // Removing the entry claims the request, so its timer can no longer report it;
                    // a reply with an unknown identifier is ignored.
                    if ((response != null) && (pendingRequests.TryRemove(response.TransactionIdentifier, out pending)))
                    {
                        var command = pending.Command;
                        // A reply from another unit still ends the pending request but raises no
                        // event.
                        if (command.UnitIdentifier == response.UnitIdentifier)
                            OnResponseReceived(command, response);
                        // Stops the request's timer.
                        pending.Dispose();
                    }
                }
                catch (SocketException)
                {
                }
                catch
                {
                    // Any other error abandons the current frame and reading goes on. A socket
                    // error does the same and leaves the liveness check to end the loop.
                    continue;
                }
            }
        }
        /// <summary>
        /// Raised from the receive task or, on timeout, from the timer's thread-pool callback, so
        /// handlers may run on different threads.
        /// </summary>
        private void OnResponseReceived(ModbusRequest request, ModbusResponse response)
        {
            ResponseReceived?.Invoke(this, new ModbusResponseEventArgs(request, response));
        }
        /// <summary>
        /// Clearing connected stops both loop conditions, and setting ExitTaskEvent wakes the send
        /// loop from WaitAny.
        /// </summary>
        private void OnConnectionLost()
        {
            connected = false;
            events.ExitTaskEvent.Set();
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Whichever of this and the receive loop removes the entry first reports the request; a
        /// timeout that comes too late finds nothing and raises nothing.
        /// </summary>
        private void OnRequestTimeout(PendingRequest request, ElapsedEventArgs e)
        {
            var transactionIdentifier = request.Command.TransactionIdentifier;
            if (pendingRequests.TryRemove(transactionIdentifier, out _))
            {
                var command = request.Command;
                // The response comes from ModbusFrameFactory.CreateResponse given only the
                // request.
                OnResponseReceived(command, ModbusFrameFactory.CreateResponse(command));
                request.Dispose();
            }
        }
        /// <summary>
        /// False for a missing or unconnected socket and for any SocketException from the checks.
        /// </summary>
        private bool IsSocketAlive()
        {
            try
            {
                if ((socket == null) || (!socket.Connected))
                    return false;
                // A socket that polls readable with no bytes available has been closed by the
                // peer. Available is read after the poll, so bytes that arrive in between do not
                // look like a close.
                return (!socket.Poll(0, SelectMode.SelectRead)) || (socket.Available != 0);
            }
            catch
            (SocketException)
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Pairs the request that was sent with its reply or with the response built on timeout.
    /// </summary>
    internal sealed class ModbusResponseEventArgs : EventArgs
    {
        private readonly ModbusRequest request;
        private readonly ModbusResponse response;
        public ModbusResponseEventArgs(ModbusRequest request, ModbusResponse response)
        {
            this.request = request;
            this.response = response;
        }
        public ModbusRequest Request => request;
        public ModbusResponse Response => response;
    }
    /// <summary>
    /// Holds one sent request and a one-shot timer started in the constructor. When the timer
    /// elapses, the handler receives this object; Dispose stops the timer.
    /// </summary>
    internal sealed class PendingRequest : IDisposable
    {
        private readonly PendingRequestTimeoutHandler timeoutHandler;
        private readonly Timer timer = new Timer();
        private bool disposed;
        private readonly ModbusRequest command;
        /// <summary>
        /// timeout is in milliseconds, as Timer.Interval takes it, and AutoReset false makes the
        /// timer fire only once.
        /// </summary>
        internal PendingRequest(ModbusRequest command, PendingRequestTimeoutHandler timeoutHandler, double timeout = 1500)
        {
            this.command = command;
            this.timeoutHandler = timeoutHandler;
            timer.Elapsed += OnTimerElapsed;
            timer.Interval = timeout;
            timer.AutoReset = false;
            timer.Enabled = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                timer.Enabled = false;
                timer.Dispose();
            }
            disposed = true;
        }
        public ModbusRequest Command => command;
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
            => timeoutHandler?.Invoke(this, e);
    }
    /// <summary>
    /// Wrap the Socket Begin/End calls in Tasks so the loops can await them.
    /// </summary>
    internal static class SocketExtensions
    {
        public static Task ConnectTaskAsync(this Socket socket, EndPoint endPoint)
        {
            if ((endPoint == null) || (socket == null))
                throw new ArgumentNullException();
            return Task.Factory.FromAsync(socket.BeginConnect(endPoint, null, socket), socket.EndConnect);
        }
        public static Task<int> SendTaskAsync(this Socket socket, byte[] buffer, int offset, int count)
        {
            if ((buffer == null) || (socket == null)) throw new ArgumentNullException();
            return Task.Factory.FromAsync(
                    socket.BeginSend(buffer, offset, count, SocketFlags.None,
                        null, socket),
                    socket.EndSend);
        }
        /// <summary>
        /// Clamps count to the space left after offset: a 260-byte buffer with offset 8 and count
        /// 300 asks for 252 bytes. It throws when count is not positive or offset lies outside the
        /// buffer, and a completed read of 0 means the peer closed.
        /// </summary>
        public static Task<int> ReceiveTaskAsync(this Socket socket, byte[] buffer, int offset, int count)
        {
            if ((buffer == null) || (socket == null))
                throw new ArgumentNullException();
            if ((count <= 0) || (buffer.Length == 0))
                throw new ArgumentException("offset");
            if ((offset < 0) || (offset >= buffer.Length))
                throw new ArgumentOutOfRangeException(nameof(offset));
            var size = Math.Min(buffer.Length - offset, count);
            return Task.Factory.FromAsync(
                socket.BeginReceive(buffer, offset, size, SocketFlags.None, null, null), socket.EndReceive);
        }
    }
    /// <summary>
    /// Holds the send loop's wake-up events in a fixed order. Index 0, CommandAddedEvent, is an
    /// auto-reset event consumed by each wake. Index 1, ExitTaskEvent, is a manual-reset event that
    /// stays set until ResetAll.
    /// </summary>
    internal sealed class WorkerEvents : IDisposable
    {
        private readonly EventWaitHandle[] eventArray;
        private readonly EventWaitHandle commandAddedEvent;
        private readonly EventWaitHandle exitTaskEvent;
        private bool disposed;
        public WorkerEvents()
        {
            eventArray = new EventWaitHandle[2];
            commandAddedEvent = new AutoResetEvent(false);
            exitTaskEvent = new ManualResetEvent(false);
            EventArray[0] = CommandAddedEvent;
            EventArray[1] = ExitTaskEvent;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                foreach (var handle in EventArray)
                {
                    handle.Close();
                    handle.Dispose();
                }
            }
            disposed = true;
        }
        public EventWaitHandle[] EventArray => eventArray;
        public EventWaitHandle CommandAddedEvent => commandAddedEvent;
        public EventWaitHandle ExitTaskEvent => exitTaskEvent;
        /// <summary>
        /// Errors from Reset, such as on a closed handle, are ignored so Disconnect's finally block
        /// can finish.
        /// </summary>
        public void ResetAll()
        {
            foreach (var handle in EventArray)
            {
                try
                {
                    handle.Reset();
                }
                catch { }
            }
        }
    }
}
