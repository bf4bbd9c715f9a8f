/*
 * Runs RDM request tasks one at a time on a dedicated background thread, and provides the timer,
 * event argument and priority queue types that support it. RdmSchedulerWorker owns a
 * RdmSchedulerStateMachine and loops calling its Process method. Callers push tasks with AddTask
 * and feed replies back through OnResponseReceived, which wakes the state machine while it waits
 * for the current task's reply. Each task moves from fetch through send, wait and reply check; on
 * timeout it is retried or ends with a timeout message handed back to the task. RdmPortTimer runs
 * its own thread that raises Tick on Execute, then again when Update arrives or its timeout
 * passes. RdmTaskQueue and RdmTaskList keep tasks grouped by RdmSchedulerPriority, with each task
 * held in at most one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using log4net;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
    #region Helpers

    /// <summary>
    /// Owns one state machine and the single thread that drives it. The constructor starts that
    /// thread, so an instance begins processing as soon as it exists and keeps running until
    /// Dispose.
    /// </summary>
    internal sealed class RdmSchedulerWorker : IDisposable
    {
        #region Private members

        /// <summary>
        /// Filled lazily by the Log property; because it is static, every worker shares one logger.
        /// </summary>
        private static ILog                             log;
        private readonly RdmSchedulerStateMachine       stateMachine = new RdmSchedulerStateMachine();
        private bool             disposed;
        private Thread           thread;
        /// <summary>
        /// Volatile so that Run's loop, on the worker thread, sees the false written by Stop on the
        /// caller's thread.
        /// </summary>
        private volatile bool    running;

        #endregion

        #region Constructor

        public RdmSchedulerWorker()
        {
            // Start resets the state machine before launching the thread, so a new worker begins
            // in the Reset state with an empty queue.
            Start();
        }

        #endregion

        #region Disposable implementation

        /// <summary>
        /// Automatically called by the default <see cref="Dispose()"/> method.
        /// </summary>
        /// <param name="disposing"><value>True</value> if this method is invoked explicit by <see cref="Dispose()"/>, otherwise <value>false</value>.</param>
        private void Dispose(bool disposing)
        {
            // Only the first call does any work; later calls return at once.
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources here.

                    Stop();
                    // The order matters: Stop runs before disposed becomes true, because Stop
                    // returns immediately once disposed is set. The state machine is disposed only
                    // after its thread has been joined or aborted.
                    stateMachine.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private properties

        private static ILog Log
        {
            // The first read creates the logger and later reads return the cached one.
            get { return log ?? (log = LogManager.GetLogger(KAE.H(7980), KAE.H(7987))); }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds a scheduler task.
        /// </summary>
        /// <param name="task">The Rdm task object</param>
        public void AddTask(ZYA task)
        {
            // After disposal, tasks are dropped silently instead of throwing.
            if (!disposed)
            {
                stateMachine.Enqueue(task);
            }
        }

        /// <summary>
        /// Empties the pending tasks, clears the response signal and sets the state machine's state
        /// to Reset.
        /// </summary>
        public void Clear()
        {
            if (!disposed)
            {
                stateMachine.Reset();
            }
        }

        /// <summary>
        /// Invokes the on response receive.
        /// </summary>
        public void OnResponseReceived(CKA response)
        {
            // Null responses are ignored, and so is any response that arrives after disposal.
            if (disposed || response == null)
            {
                return;
            }

            // Passes the response members to SetResponse as packet id, data length, port id and
            // data, in that order. The event SetResponse raises releases the WaitForResponse
            // state.
            stateMachine.SetResponse(response.H, response.el, response.E, response.em);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// If a thread already exists it is stopped first, so at most one worker thread runs per
        /// instance.
        /// </summary>
        private void Start()
        {
            if (!disposed)
            {
                if (thread != null)
                {
                    Stop();
                }

                // Set before the thread starts, so Run's while loop does not exit on its first
                // check.
                running = true;

                // Clear scheduler
                stateMachine.Reset();

                thread = new Thread(Run);
                // A new Thread is a foreground thread by default, so an undisposed worker keeps
                // the process alive.
                thread.Start();
            }
        }

        private void Stop()
        {
            // The running check stops a second Stop, such as Dispose after an earlier Stop, from
            // repeating the join.
            if (!disposed && running)
            {
                running = false;
                // Release clears queued tasks and sets the queue event, which wakes the worker if
                // it is blocked in WaitForTask. With the queue empty it gets null and returns to
                // Reset, and Run's loop then sees running is false and ends.
                stateMachine?.Release();

                try
                {
                    var waitTime = 20 * 1000; // 20 seconds wait time
                    // Join waits up to 20,000 ms; the thread is aborted only if it is still alive
                    // after that.
                    if (thread != null && !thread.Join(waitTime))
                    {
                        Log.Error(KAE.H(23997));
                        thread?.Abort();
                    }
                }
                catch (ThreadStateException tx)
                {
                    Log.Error(KAE.H(24141), tx);
                }
                catch (ArgumentOutOfRangeException ax)
                {
                    Log.Error(KAE.H(24236), ax);
                }
                catch (ObjectDisposedException dx)
                {
                    Log.Error(KAE.H(24345), dx);
                }
                catch (System.Security.SecurityException sx)
                {
                    Log.Error(KAE.H(24446), sx);
                }
                catch (ThreadAbortException)
                {
                    // If the calling thread is itself aborted while joining, ResetAbort cancels
                    // the abort so Stop can finish and clear the thread field.
                    Thread.ResetAbort();
                }

                // Cleared even after a failed join, so a later Start creates a fresh thread.
                thread = null;
            }
        }
        #endregion

        #region Threading methods

        /// <summary>
        /// Each pass performs one state transition, and the loop condition is checked only between
        /// transitions. A stop request therefore takes effect after the current state's work, which
        /// may include a blocking wait.
        /// </summary>
        private void Run()
        {
            while (running)
            {
                try
                {
                    // ObjectDisposedException is swallowed so that a pass running into disposed
                    // events ends quietly. Any other exception is logged, and the loop continues
                    // from whatever state was last set.
                    stateMachine.Process();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    Log.Error(KAE.H(24535), ex);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Handles one RDM request at a time. Process is called repeatedly from the single worker
    /// thread. Enqueue, SetResponse, Reset and Release may be called from other threads; they
    /// communicate with Process only through the queue, the two events and their locks.
    /// </summary>
    internal sealed class RdmSchedulerStateMachine : IDisposable
    {
        #region Private members

        #region State Machine

        /// <summary>
        /// A normal pass runs Reset, FetchTask, SendRequest, WaitForResponse, ProcessResponse and
        /// back to Reset. TimedOut either goes back to SendRequest for a retry or ends in Reset.
        /// </summary>
        private enum State
        {
            Reset,
            FetchTask,
            SendRequest,
            WaitForResponse,
            ProcessResponse,
            TimedOut,
        }

        #endregion

        private static ILog             log;
        private readonly object         queueLock = new object(); // Sync object
        /// <summary>
        /// A manual-reset event that stays signalled while the queue may hold tasks; WaitForTask
        /// lowers it only when it takes the last one.
        /// </summary>
        private readonly ManualResetEvent queueEvent = new ManualResetEvent(false);
        private readonly Queue<ZYA>       queue = new Queue<ZYA>();
        private bool                    disposed;
        /// <summary>
        /// Read and written only through CurrentState, so every access is under stateLock.
        /// </summary>
        private State                   state = State.Reset;

        /// <summary>
        /// Holds the latest reply stored by SetResponse. It is guarded by responseLock because it
        /// is written on the caller's thread and read by Process on the worker thread.
        /// </summary>
        private ResponseData            response;
        /// <summary>
        /// Set by SetResponse and lowered before each send, so a reply signalled before the send
        /// cannot satisfy the wait.
        /// </summary>
        private readonly ManualResetEvent responseEvent = new ManualResetEvent(false);
        private readonly object         stateLock = new object(); // Sync object
        /// <summary>
        /// Touched only by Process on the worker thread.
        /// </summary>
        private ZYA                     currentTask;
        private readonly object         responseLock = new object(); // Sync object
        #endregion

        #region Constructor

        public RdmSchedulerStateMachine()
        {
            CurrentState = State.Reset;
        }

        #endregion
        
        #region Disposalbe implementation

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Only the first call does work; the events are disposed before the queue is emptied.
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources here
                    queueEvent.Dispose();
                    responseEvent.Dispose();
                    lock (queueLock)
                    {
                        queue.Clear();
                    }
                }

                disposed = true;
            }
        }
        #endregion

        #region Private properties

        private static ILog Log
        {
            get { return log ?? (log = LogManager.GetLogger(KAE.H(7980), KAE.H(7987))); }
        }

        /// <summary>
        /// Every read and write goes through stateLock, so writes from Reset on another thread and
        /// from Process are serialized.
        /// </summary>
        private State CurrentState
        {
            get
            {
                lock (stateLock)
                {
                    return state;
                }
            }
            set
            {
                lock (stateLock)
                {
                    state = value;
                }
            }
        }
        #endregion

        #region Helper structures

        // Response helper structure
        private struct ResponseData
        {
            public uint   PacketId;   // Packet Id
            public ushort DataLength; // Pdl (Packet Data-Length)
            public ushort PortId;     // Local port id
            public byte[] Data;       // Data
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Unlike Release, this does not set queueEvent, so a worker blocked in WaitForTask stays
        /// blocked until a task is enqueued.
        /// </summary>
        public void Reset()
        {
            lock (queueLock)
            {
                queue.Clear();
            }
            responseEvent.Reset();
            CurrentState = State.Reset;
        }

        /// <summary>
        /// Used on shutdown: with the queue empty, setting queueEvent makes WaitForTask return null
        /// instead of blocking.
        /// </summary>
        public void Release()
        {
            lock (queueLock)
            {
                queue.Clear();
            }
            queueEvent.Set();
        }

        /// <summary>
        /// Null tasks are ignored.
        /// </summary>
        public void Enqueue(ZYA task)
        {
            // Check for null
            if (task == null)
            {
                return;
            }

            lock (queueLock)
            {
                queue.Enqueue(task);
            }
            // Signalled after the lock is released. WaitForTask lowers the event under the same
            // lock, and only when it dequeues the last item, so an item enqueued afterwards always
            // leaves the event set.
            queueEvent.Set();
        }

        public void SetResponse(uint packetId, ushort dataLength, ushort portId, byte[] data)
        {
            // Store the received bytes in the structure
            lock (responseLock)
            {
                // Overwrites any earlier reply that was not read; only the latest one is kept.
                response = new ResponseData
                {
                    PacketId   = packetId,
                    DataLength = dataLength,
                    PortId     = portId,
                    Data       = data
                };
            }
            responseEvent.Set();
        }

        #endregion

        #region Threading methods
        /// <summary>
        /// Finite-State-Machine
        /// </summary>
        public void Process()
        {
            // Read once, so the switch works on a single value even if another thread changes the
            // state during this pass.
            State current = CurrentState;
            switch (current)
            {
                // Clears the task and the stored reply, then moves on to fetch the next task.
                case State.Reset:
                {
                    // Cleanup resources
                    currentTask = null;
                    lock (responseLock)
                    {
                        // The default value has Data null and DataLength 0.
                        response = default(ResponseData);
                    }
                    responseEvent.Reset();

                    CurrentState = State.FetchTask;
                    break;
                }
                // Blocks in WaitForTask until a task is queued or Release wakes it. A null result
                // sends the machine back to Reset.
                case State.FetchTask:
                {
                    // Query Queue object
                    currentTask = WaitForTask();
                    CurrentState = currentTask == null ? State.Reset : State.SendRequest;
                    break;
                }
                case State.SendRequest:
                {
                    // Lowered before the request is issued, so only a reply signalled after this
                    // point ends the wait.
                    responseEvent.Reset();
                    // If, after this call, get_H() is true and the request's df differs from
                    // CFA.E, no reply is awaited and the machine goes straight to Reset. Otherwise
                    // it moves on to wait.
                    currentTask.H();

                    // Check early out conditions.
                    if (currentTask.get_H() && currentTask.Request.RequestStruct.df != CFA.E)
                    {
                        // Early out because request was invalid
                        CurrentState = State.Reset;
                        break;
                    }

                    CurrentState = State.WaitForResponse;
                    break;
                }
                case State.WaitForResponse:
                {
                    // The wait grows with each retry; see GetWaitTime.
                    var actualWaitTime = GetWaitTime(currentTask);

                    // WaitOne with an int waits that many milliseconds. A signal leads to
                    // ProcessResponse; expiry leads to TimedOut.
                    CurrentState = responseEvent.WaitOne(actualWaitTime) ? State.ProcessResponse : State.TimedOut;
                    break;
                }
                case State.ProcessResponse:
                {
                    // Fetch response
                    ResponseData received;
                    lock (responseLock)
                    {
                        // Copied under the lock. Since ResponseData is a struct, a later
                        // SetResponse cannot change this copy's fields, though the Data array
                        // reference is shared.
                        received = response;
                    }

                    if (currentTask != null)
                    {
                        State taskState;

                        // Returns Reset when a message was delivered and TimedOut when the reply
                        // was rejected. A wrong or malformed reply is therefore handled like no
                        // reply and may be retried.
                        ProcessResponse(currentTask, received, out taskState);

                        CurrentState = taskState;
                    }
                    else
                    {
                        Log.Warn(KAE.H(24614));
                        CurrentState = State.Reset;
                    }
                    
                    break;
                }
                case State.TimedOut:
                {
                    // Check if Discovery id, as we don't like to see a lot of timeout warnings
                    var unexpected = true;

                    if (currentTask != null)
                    {
                        // Timeouts for discovery unique-branch and discovery unmute are still
                        // retried, but they are not logged.
                        if (currentTask.ParameterId == RdmParameterId.DiscoveryUniqueBranch || currentTask.ParameterId == RdmParameterId.DiscoveryUnmute)
                        {
                            unexpected = false;
                        }

                        // The number of the retry about to happen. For example, RetryMax 3 and
                        // RetryCounter 3 give 1; after one decrement, a counter of 2 gives 2.
                        var currentRetry = currentTask.RetryMax - currentTask.RetryCounter + 1;
                        var prefix       = GetLogPrefix(currentTask);

                        // Handle retry
                        if (currentTask.RetryEnabled && currentTask.RetryCounter > 0)
                        {
                            if (unexpected)
                            {
                                Log.Warn(prefix + string.Format(KAE.H(24725), currentTask.Request.RequestStruct.dg.ToFriendlyString(), GetWaitTime(currentTask), currentRetry, currentTask.RetryMax));
                            }
                            // Decrementing before resending limits retries to RetryCounter's
                            // starting value; a counter of 3 allows three retries, so four sends
                            // in all. Going to SendRequest instead of Reset keeps currentTask.
                            currentTask.RetryCounter--;
                            CurrentState = State.SendRequest;
                            break;
                        }

                        // Once retries are exhausted, the task is given a VXA with empty data,
                        // data length 0, the request's destination port and packet id, and kind
                        // XFA.H. That is the same kind ProcessResponse builds for an empty
                        // discovery reply. A null currentTask skips this and only resets.
                        if (unexpected)
                        {
                            // Retry-enabled tasks log the number of retries done (currentRetry -
                            // 1); other tasks log a fixed text plus the parameter id.
                            Log.Warn(prefix + (currentTask.RetryEnabled ? string.Format(KAE.H(24896), (currentRetry - 1)) : KAE.H(24869) + currentTask.Request.RequestStruct.dg.ToFriendlyString()));
                        }

                        // Prepare time-out message
                        currentTask.H(new VXA(new AKA(new byte[0]), new byte[0], currentTask.Request.DestinationPort, 0, XFA.H, currentTask.Request.PacketId));
                    }

                    // End of state process time-out occured
                    CurrentState = State.Reset;
                    break;
                }
                // Any unknown state value falls back to Reset.
                default:
                    CurrentState = State.Reset;
                    break;
            }
        }

        /// <summary>
        /// Turns the stored reply into a VXA message for the task. nextState is Reset when a
        /// message was built and delivered through task.H, otherwise TimedOut. There are three
        /// paths: discovery unique-branch replies, replies of at least 26 bytes checked as full
        /// responses, and all other replies, which at most log.
        /// </summary>
        private static void ProcessResponse(ZYA task, ResponseData received, out State nextState)
        {
            OXA request = task.Request;
            VXA message = null;
            var prefix  = GetLogPrefix(task);

            // Discovery unique-branch replies always produce a message, so this path never yields
            // TimedOut. The reply is decoded by SYA.H when possible; otherwise it becomes kind
            // XFA.I when DataLength is above 0 and kind XFA.H when it is 0.
            if (request.RequestStruct.dg == RdmParameterId.DiscoveryUniqueBranch)
            {
                #region UDB

                if (SYA.H(received.Data, out var discovery))
                {
                    message = new VXA(discovery, new byte[0], received.PortId, received.DataLength, XFA.E, received.PacketId);
                }
                else if (received.DataLength > 0)
                {
                    message = new VXA(new FXA(received.Data), new byte[0], received.PortId, received.DataLength, XFA.I, received.PacketId);
                }
                else
                {
                    message = new VXA(new AKA(received.Data), new byte[0], received.PortId, received.DataLength, XFA.H, received.PacketId);
                }

                #endregion
            }
            else if (received.DataLength >= 26)
            {
                #region RDM Response

                // The first byte must be 0xCC. DYA.H must then accept the data at the given length
                // before SYA.H builds the candidate message.
                if (received.Data[0] == 0xCC)
                {
                    if (DYA.H(received.Data, received.DataLength))
                    {
                        VXA candidate = SYA.H(received.Data, received.DataLength, received.PortId, received.PacketId);
                        if (candidate != null)
                        {
                            // candidate is passed by ref, so YYA.H may replace it; the struct cast
                            // below uses whatever object it leaves.
                            YYA.H(task.PortDevice, request, ref candidate);

                            WXA responseStruct = (WXA)candidate.MessageStruct;
                            // A reply is accepted only if the request was broadcast or its dc
                            // equals the reply's dd, and the packet ids match. A unique id
                            // mismatch is logged as an error and a packet id mismatch only at
                            // debug level; either one leaves message null.
                            WXA requestStruct  = task.Request.RequestStruct;

                            // Check if broadcasted
                            if (!requestStruct.dc.IsBroadcast() && !requestStruct.dc.Equals(responseStruct.dd))
                            {
                                Log.Error(string.Format(KAE.H(25107), prefix, responseStruct.dd.ToUniqueId(), task.Request.RequestStruct.dc.ToUniqueId(), request.RequestStruct.dg.ToFriendlyString()));
                            }
                            else if (task.Request.PacketId != candidate.PacketId)
                            {
                                Log.Debug(string.Format(KAE.H(24953), prefix, candidate.PacketId, task.Request.PacketId, request.RequestStruct.dg.ToFriendlyString()));
                            }
                            else
                            {
                                message = candidate;
                            }
                        }
                    }
                    else
                    {
                        Log.Debug(prefix + KAE.H(25239) + request.RequestStruct.dg.ToFriendlyString() + KAE.H(25306));
                    }
                }
                else
                {
                    Log.Debug(string.Format(KAE.H(25309), prefix, received.Data[0], request.RequestStruct.dg.ToFriendlyString()));
                }

                #endregion
            }
            else if (request.RequestStruct.dg != RdmParameterId.DiscoveryUnmute && received.DataLength != 0)
            {
                // Short, non-empty replies to anything other than discovery unmute are logged.
                // Empty replies and unmute replies fall through silently. In all these cases
                // message stays null, so the result is TimedOut.
                Log.Debug(string.Format(KAE.H(25410), prefix, received.DataLength, request.RequestStruct.dg.ToFriendlyString()));
            }

            if (message != null)
            {
                nextState = State.Reset;
                // nextState is set before the task receives its message.
                task.H(message);
            }
            else
            {
                nextState = State.TimedOut;
            }
        }
        #endregion

        #region State machine helpers

        #region Wait for event helpers

        /// <summary>
        /// Waits with no timeout until queueEvent is set by Enqueue or Release.
        /// </summary>
        private ZYA WaitForTask()
        {
            queueEvent.WaitOne();

            // Query for next task
            lock (queueLock)
            {
                var count = queue.Count;

                // Count is read before dequeuing, so a count of 1 means the queue is now empty,
                // and only then is the event lowered. A count of 0 (after Release) returns null
                // and leaves the event set.
                var task = count > 0 ? queue.Dequeue() : null;
                if (count == 1)
                {
                    queueEvent.Reset();
                }

                return task;
            }
        }

        /// <summary>
        /// Gives the timeout in milliseconds for the current attempt: ExpiringTime times the
        /// attempt number. For example, ExpiringTime 100, RetryMax 3 and RetryCounter 3 give 100;
        /// with RetryCounter 1 the multiplier is (3-1)+1 = 3, giving 300. Math.Max keeps the
        /// multiplier at least 1 if RetryCounter exceeds RetryMax.
        /// </summary>
        private static int GetWaitTime(ZYA task)
        {
            var currentRetry = Math.Max(0, task.RetryMax - task.RetryCounter) + 1;
            return task.ExpiringTime * currentRetry;
        }

        /// <summary>
        /// Returns an empty string when the task, its port device or the controller device is null.
        /// Otherwise the prefix holds the controller Guid and a port number counted from 1, so
        /// PortId 0 is shown as 1.
        /// </summary>
        private static string GetLogPrefix(ZYA task)
        {
            // Prepare log prefix
            var prefix     = string.Empty;
            var portDevice = task?.PortDevice;

            if (portDevice?.RdmControllerDevice != null)
            {
                var uniqueId    = new RdmUniqueId(task.Request.RequestStruct.dc);
                var subId       = task.Request.RequestStruct.de;
                prefix            = string.Format(KAE.H(25574), portDevice.RdmControllerDevice.Guid, portDevice.PortId + 1);
                // The unit-specific part is added only for a destination that is neither broadcast
                // nor empty.
                if (!uniqueId.IsBroadcast() && uniqueId != RdmUniqueId.Empty)
                {
                    prefix += string.Format(KAE.H(25639), uniqueId, subId, task.Request.RequestStruct.I);
                }
                prefix += KAE.H(25718);
            }

            return prefix;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Per-port timer. Execute starts a worker thread on demand and triggers a Tick of kind IGA.H.
    /// The thread then waits up to timeout ms for Update, raising IGA.E if Update comes or IGA.I if
    /// the time runs out, and then waits for the next Execute. It stops through IsRunning = false
    /// or Dispose.
    /// </summary>
    internal sealed class RdmPortTimer : IDisposable
    {
        #region Private members

        /// <summary>
        /// In milliseconds; zero or a negative value makes Run wait for Update with no limit.
        /// </summary>
        private readonly    int                 timeout;
        private readonly    ILog                log = LogManager.GetLogger(KAE.H(7980), KAE.H(26296));
        private readonly    object              syncRoot          = new object();
        /// <summary>
        /// All three events are manual-reset, so a signal raised while the thread is busy stays set
        /// until Run lowers it.
        /// </summary>
        private readonly    ManualResetEvent    executeEvent    = new ManualResetEvent(false);
        private readonly    ManualResetEvent    updateEvent     = new ManualResetEvent(false);
        /// <summary>
        /// Set to end the thread. Run resets it at start, so the timer can be started again after a
        /// stop.
        /// </summary>
        private readonly    ManualResetEvent    stopEvent     = new ManualResetEvent(false);
        private bool        disposed;
        /// <summary>
        /// Written only inside the syncRoot lock in IsRunning; Run reads it without the lock.
        /// </summary>
        private bool        running;
        private Thread      thread;
        private OYA        owner;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance <see cref="RdmPortTimer"/>.
        /// </summary>
        internal RdmPortTimer()
        {
        }

        /// <summary>
        /// Creates a new instance <see cref="RdmPortTimer"/> with given parameters.
        /// </summary>
        /// <param name="owner">Devices port</param>
        /// <param name="timeout">Update timeout</param>
        internal RdmPortTimer(OYA owner, int timeout)
        {
            // Owner needs a RdmControllerDevice before the timer starts, because the thread name
            // is built from it.
            Owner   = owner;
            this.timeout = timeout;
        }
        #endregion

        #region Disposable implementation

        /// <summary>
        /// Automatically called by the default <see cref="Dispose()"/> method.
        /// </summary>
        /// <param name="disposing"><value>True</value> if this method is invoked explicit by <see cref="Dispose()"/>, otherwise <value>false</value>.</param>
        private void Dispose(bool disposing)
        {
            // Update is signalled before the stop, so a thread waiting after a tick can wake and
            // raise IGA.E. IsRunning = false then sets stopEvent and joins the thread.
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources here.
                    Update();
                    IsRunning = false;
                }

                // The events are disposed on both paths, after the thread has been stopped when
                // disposing is true.
                executeEvent.Dispose();
                updateEvent.Dispose();
                stopEvent.Dispose();

                disposed = true;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public members

        #region Public properties
        /// <summary>
        /// Holds the port object.
        /// </summary>
        public OYA Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Indicates if the scheduler is running or not.
        /// </summary>
        public bool IsRunning
        {
            // Read without the lock.
            get
            {
                return running;
            }
            set
            {
                // The lock serializes start and stop, so two callers cannot create two threads.
                // Setting the value it already has does nothing.
                lock (syncRoot)
                {
                    if (running == value)
                    {
                        return;
                    }

                    running = value;
                    if (running)
                    {
                        // A default foreground thread; Owner and its RdmControllerDevice must be
                        // non-null here because the name uses them.
                        thread = new Thread(Run)
                        {
                            Name = string.Format(KAE.H(25723), Owner.RdmControllerDevice.Guid, Owner.PortId + 1)
                        };
                        thread.Start();
                    }
                    else
                    {
                        try
                        {
                            const int waitTime = 20 * 1000; // 20 seconds wait time
                            // running is already false, but the thread may be blocked in WaitAny.
                            // stopEvent is in both of Run's wait sets, so it wakes either wait.
                            stopEvent.Set(); // Release threading event #3
                            // Joins for up to 20,000 ms and aborts only if the thread is still
                            // alive.
                            if (thread != null && !thread.Join(waitTime))
                            {
                                log.Error(KAE.H(25794));
                                thread?.Abort();
                            }
                        }
                        catch (ThreadStateException tx)
                        {
                            log.Error(KAE.H(25926), tx);
                        }
                        catch (ArgumentOutOfRangeException ax)
                        {
                            log.Error(KAE.H(26015), ax);
                        }
                        catch (ObjectDisposedException dx)
                        {
                            log.Error(KAE.H(26118), dx);
                        }
                        catch (System.Security.SecurityException sx)
                        {
                            log.Error(KAE.H(26213), sx);
                        }
                        catch (ThreadAbortException)
                        {
                            // Cancels an abort of the calling thread so the setter can finish and
                            // clear the thread field.
                            Thread.ResetAbort();
                        }
                        thread = null;
                    }
                }
            }
        }
        #endregion

        #region Public events

        /// <summary>
        /// Occurs when messages needs to be send.
        /// </summary>
        public event EventHandler<IGA> Tick;
        #endregion
        #endregion

        #region Public methods

        /// <summary>
        /// Signals an immediate execute.
        /// </summary>
        public void Execute()
        {
            // Check if timer is running
            if (!IsRunning)
            {
                // The check and the set are separate steps, but the setter compares again under
                // its lock, so concurrent Execute calls start only one thread.
                IsRunning = true;
            }
            // Set after starting. Because the event is manual-reset, Run still sees it even if it
            // reaches WaitAny later.
            executeEvent.Set();
        }

        /// <summary>
        /// Hints the timer to update expiring.
        /// </summary>
        public void Update()
        {
            // Only has an effect while Run is in its second wait. An Update at any other time is
            // lowered by the next Execute pass before it can count.
            updateEvent.Set();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Raises the tick event.
        /// </summary>
        protected void OnTick(IGA type)
        {
            // Copied to a local so the null check and the call use the same delegate. Handlers run
            // asynchronously through BeginInvoke on a thread-pool thread, so Run does not wait for
            // them; OnTickCompleted ends each call.
            var handler = Tick;

            if (handler == null)
            {
                return;
            }

            // Async notify on threadpool
            handler.BeginInvoke(this, type, OnTickCompleted, null);
        }
        #endregion

        #region Threading method

        private void Run()
        {
            // State machine
            stopEvent.Reset(); // Reset to enable re-starting
            // First wait: the next Execute, or stop.
            var waitAllHandles = new WaitHandle[]
            {
                executeEvent,
                stopEvent,
            };
            // Second wait, after a tick: Update or stop, limited by updateTimeout.
            var waitHandles = new WaitHandle[]
            {
                updateEvent,
                stopEvent,
            };
            // For example, a timeout of 500 waits 500 ms for Update; a timeout of 0 becomes
            // Timeout.Infinite, so IGA.I is never raised.
            var updateTimeout = timeout > 0 ? timeout : Timeout.Infinite;

            while (running)
            {
                // With no timeout, WaitAny returns the index of a signalled handle. If both are
                // set, the lowest index wins, so a pending Execute is served before a stop.
                var index = WaitHandle.WaitAny(waitAllHandles);

                if (index >= 0 && index < waitAllHandles.Length && ReferenceEquals(waitAllHandles[index], stopEvent))
                {
                    // Stop requested
                    break;
                }

                if (ReferenceEquals(waitAllHandles[index], executeEvent))
                {
                    // Lower event flag only once it has been taken, so an Execute that comes
                    // before the wait or during a tick is kept for the next pass
                    executeEvent.Reset();

                    // Lower update flag
                    updateEvent.Reset();

                    // Trigger send
                    OnTick(IGA.H);

                    // Update pending from before this tick was lowered above, so only an Update
                    // signalled after the tick ends this wait early.
                    index = WaitHandle.WaitAny(waitHandles, updateTimeout);

                    // The time ran out with no Update and no stop.
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // Request update event
                        OnTick(IGA.I);
                    }
                    else if (index >= 0 && index < waitHandles.Length)
                    {
                        // Update arrived in time.
                        if (ReferenceEquals(waitHandles[index], updateEvent))
                        {
                            // Request updated event
                            OnTick(IGA.E);
                        }
                        else if (ReferenceEquals(waitHandles[index], stopEvent))
                        {
                            // A stop during the second wait ends the thread without waiting for
                            // another Execute.
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Completion callback on the thread pool. EndInvoke finishes the asynchronous call, and
        /// any exception a handler threw is discarded here.
        /// </summary>
        private static void OnTickCompleted(IAsyncResult result)
        {
            // The AsyncDelegate of the remoting AsyncResult is the delegate BeginInvoke was called
            // on.
            var handler = (EventHandler<IGA>)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate;

            try
            {
                handler.EndInvoke(result);
            }
            catch
            {
                // Ignores everything
            }
        }
        #endregion
    }
    #endregion

    #region Coventional event arguments

    /// <summary>
    /// Holds information of an added <see cref="WYA"/>.
    /// </summary>
    internal sealed class RdmDeviceAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor with no null check, so Device may be null.
        /// </summary>
        private readonly WYA device;

        public RdmDeviceAddedEventArgs(WYA device)
        {
            this.device = device;
        }

        public WYA Device
        {
            get { return device; }
        }
    }

    /// <summary>
    /// Holds information of an removed <see cref="WYA"/>.
    /// </summary>
    internal sealed class RdmDeviceRemovedEventArgs : EventArgs
    {
        private readonly WYA device;

        public RdmDeviceRemovedEventArgs(WYA device)
        {
            this.device = device;
        }

        public WYA Device
        {
            get { return device; }
        }
    }

    /// <summary>
    /// Holds information of an added <see cref="OYA"/>.
    /// </summary>
    internal sealed class RdmPortAddedEventArgs : EventArgs
    {
        private readonly OYA portDevice;

        public RdmPortAddedEventArgs(OYA portDevice)
        {
            this.portDevice = portDevice;
        }

        public OYA Port
        {
            get { return portDevice; }
        }
    }

    /// <summary>
    /// Holds information of an removed <see cref="OYA"/>.
    /// </summary>
    internal sealed class RdmPortRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed as Port.
        /// </summary>
        private readonly OYA sender;

        public RdmPortRemovedEventArgs(OYA port)
        {
            sender = port;
        }

        public OYA Port
        {
            get { return sender; }
        }
    }

    /// <summary>
    /// Holds information about the status update.
    /// </summary>
    internal sealed class RdmPortStatusEventArgs : EventArgs
    {
        #region Private members

        private readonly OYA sender;
        /// <summary>
        /// Unlike the port, the event type can be changed after construction through EventType.
        /// </summary>
        private          UGA                   eventType;
        #endregion

        #region Constructor

        /// <summary>
        /// Holds event information.
        /// </summary>
        /// <param name="port">Owning port</param>
        /// <param name="type">Event type</param>
        internal RdmPortStatusEventArgs(OYA port, UGA type)
        {
            sender    = port;
            EventType = type;
        }
        #endregion

        #region Public members

        /// <summary>
        /// The owning <see cref="OYA"/> device.
        /// </summary>
        public OYA PortDevice
        {
            get { return sender; }
        }

        /// <summary>
        /// The event type.
        /// </summary>
        public UGA EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }
        #endregion
    }
    #endregion

    #region Task queue

    /// <summary>
    /// Stores tasks grouped by RdmSchedulerPriority. There is one RdmTaskList per enum value,
    /// created up front, and taskLists maps every queued task to the list that holds it. Public
    /// mutators lock syncRoot, and each RdmTaskList also has its own lock.
    /// </summary>
    internal sealed class RdmTaskQueue
    {
        #region Private members

        private readonly object                                                                         syncRoot        = new object();
        /// <summary>
        /// Key equality uses RdmTaskBase's Equals and GetHashCode, so a task equal to one already
        /// queued counts as a duplicate. RdmPortTask's hash combines identifier, port and base
        /// hash.
        /// </summary>
        private readonly Dictionary<RdmTaskBase, RdmTaskList>    taskLists                   = new Dictionary<RdmTaskBase, RdmTaskList>();
        private readonly Dictionary<RdmSchedulerPriority, RdmTaskList> priorityLists = new Dictionary<RdmSchedulerPriority, RdmTaskList>();
        /// <summary>
        /// The number of enum members minus one; for example, four priorities give 3.
        /// </summary>
        private readonly int                                                                            maxPriority               = Enum.GetValues(typeof(RdmSchedulerPriority)).Length - 1;
        /// <summary>
        /// ResetRound starts the round counter at 1 and the position at EveryRound, and clears
        /// CurrentTask.
        /// </summary>
        private          ushort                                                                         round;
        private RdmTaskBase                                                                           currentTask;
        private          RdmSchedulerPriority                                                           currentPriority;
        #endregion

        #region Constructor

        public RdmTaskQueue()
        {
            // Initialize empty lists
            foreach (var key in Enum.GetValues(typeof(RdmSchedulerPriority)).Cast<RdmSchedulerPriority>())
            {
                // Every enum value gets its own list, so priorityLists[priority] in Add finds a
                // list for any defined value. A value outside the enum throws
                // KeyNotFoundException.
                priorityLists[key] = new RdmTaskList();
            }

            ResetRound();
        }

        #endregion

        #region Public members

        public RdmTaskBase CurrentTask
        {
            get { return currentTask; }
            private set { currentTask = value; }
        }

        /// <summary>
        /// Gets the count of remaining tasks.
        /// </summary>
        public int Count
        {
            // Each list's count is read under that list's own lock, not under syncRoot, so the
            // total can be out of step with a concurrent Add or Remove.
            get { return priorityLists.Values.Sum(list => list.Count); }
        }

        /// <summary>
        /// Gets if this <see cref="RdmTaskQueue"/> doesn't contains anymore tasks.
        /// </summary>
        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Occurs when scheduler round is completed.
        /// </summary>
        public event EventHandler<ushort> RoundCompleted;
        #endregion

        #region Public methods

        /// <summary>
        /// Clears this <see cref="RdmTaskQueue"/>.
        /// </summary>
        public void Clear()
        {
            lock (syncRoot)
            {
                // Also resets the round state.
                ResetRound();
                taskLists.Clear();

                foreach (var value in priorityLists.Values)
                {
                    value.Clear();
                }
            }
        }

        /// <summary>
        /// Removes the specified task from this <see cref="RdmTaskQueue"/>.
        /// </summary>
        /// <param name="task">Task to be removed</param>
        /// <returns><paramref name="task"/> successfully removed; false if <paramref name="task"/> is not found in this <see cref="RdmTaskQueue"/>.</returns>
        public bool Remove(RdmTaskBase task)
        {
            if (task == null)
            {
                // Null is rejected before taking the lock.
                throw new ArgumentNullException(KAE.H(26321));
            }

            lock (syncRoot)
            {
                RdmTaskList queue;

                // The task is removed from the map first, then from its list; the list's own
                // result is returned.
                if (taskLists.TryGetValue(task, out queue) && taskLists.Remove(task))
                {
                    return queue.Remove(task);
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the specified tasks from this <see cref="RdmTaskQueue"/>.
        /// </summary>
        /// <param name="tasks">Tasks to be removed</param>
        public void RemoveRange(IEnumerable<RdmTaskBase> tasks)
        {
            // A null element throws ArgumentNullException from Remove partway through, and tasks
            // removed earlier stay removed.
            foreach (var value in tasks)
            {
                Remove(value);
            }
        }

        /// <summary>
        /// Adds a task to queue.
        /// </summary>
        /// <param name="task">Task to add</param>
        /// <param name="priority">Task priority</param>
        public void Add(RdmTaskBase task, RdmSchedulerPriority priority)
        {
            if (task == null)
            {
                throw new ArgumentNullException(KAE.H(26321));
            }

            lock (syncRoot)
            {
                // A duplicate add throws ArgumentException, so a task lives in one list only.
                if (taskLists.ContainsKey(task))
                {
                    throw new ArgumentException(KAE.H(26330), KAE.H(26321));
                }
                var queue = priorityLists[priority];
                taskLists.Add(task, queue);
                queue.Add(task);
            }
        }

        /// <summary>
        /// Adds the specified tasks to <see cref="RdmTaskQueue"/>.
        /// </summary>
        /// <param name="tasks">Tasks to add</param>
        /// <param name="priority">Task priority</param>
        public void AddRange(IEnumerable<RdmTaskBase> tasks, RdmSchedulerPriority priority)
        {
            // Stops at the first null or duplicate; tasks added before it stay added.
            foreach (var task in tasks)
            {
                Add(task, priority);
            }
        }

        /// <summary>
        /// Changes the specified task's priority.
        /// </summary>
        /// <param name="task">The task</param>
        /// <param name="priority">New task priority</param>
        public void ChangePriority(RdmTaskBase task, RdmSchedulerPriority priority)
        {
            // Finds the current priority by matching the stored list against priorityLists with
            // Equals, which RdmTaskList does not override, so this is reference identity with the
            // per-priority list. An unknown task throws ArgumentException, and an unchanged
            // priority returns without change. A moved task goes to the end of the new list.
            lock (syncRoot)
            {
                // Attempt to get task
                if (taskLists.TryGetValue(task, out var queue))
                {
                    // Check if priority needs to be changed at all
                    var foundPriority = priorityLists.First(pair => queue.Equals(pair.Value)).Key;
                    if (foundPriority == priority)
                    {
                        // No change needed
                        return;
                    }

                    // Remove old rule, add new one
                    if (taskLists.Remove(task) && queue.Remove(task))
                    {
                        // Add task at new priority
                        var newQueue = priorityLists[priority];
                        taskLists.Add(task, newQueue);
                        newQueue.Add(task);
                        return;
                    }

                    // Reached only if removal from the map or from the list fails.
                    throw new InvalidOperationException(KAE.H(26391));
                }

                throw new ArgumentException(KAE.H(26492));
            }
        }

        /// <summary>
        /// Check if given task is still in this <see cref="RdmTaskQueue"/>.
        /// </summary>
        /// <param name="task">Task to check</param>
        /// <returns>Task is in this <see cref="RdmTaskQueue"/>.</returns>
        public bool Contains(RdmTaskBase task)
        {
            lock (syncRoot)
            {
                return taskLists.ContainsKey(task);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Steps to the next enum value. While that value is still at or below Low it returns
        /// false; otherwise it wraps to EveryRound and returns true, marking the end of a round.
        /// </summary>
        private static bool NextPriority(ref RdmSchedulerPriority priority)
        {
            if (++priority <= RdmSchedulerPriority.Low)
            {
                return false;
            }

            priority = RdmSchedulerPriority.EveryRound;
            return true;
        }

        private void ResetRound()
        {
            CurrentTask   = null;
            round  = 1;
            currentPriority = RdmSchedulerPriority.EveryRound;
        }

        /// <summary>
        /// Raised synchronously on the calling thread, with the number of the round that finished.
        /// </summary>
        private void OnRoundCompleted(ushort completedRound)
        {
            RoundCompleted?.Invoke(this, completedRound);
        }
        #endregion
    }

    /// <summary>
    /// A locked list of tasks that is also its own enumerator. index is a cursor kept between
    /// calls, starting at -1 before the first item.
    /// </summary>
    internal sealed class RdmTaskList : IEnumerator<RdmTaskBase>, ICollection<RdmTaskBase>
    {
        #region Private members

        private readonly object      syncRoot     = new object();
        /// <summary>
        /// Starts with room for 256 items.
        /// </summary>
        private readonly List<RdmTaskBase>   items = new List<RdmTaskBase>(256);
        private          int         index;
        #endregion

        #region Constructor

        public RdmTaskList()
        {
            Reset();
        }
        #endregion

        #region IENumerator<RdmTaskBase> implementation

        /// <summary>
        /// Nothing to release. foreach calls this, but it does not reset the cursor, so a new
        /// foreach continues from where the last one stopped unless Reset is called.
        /// </summary>
        public void Dispose()
        {
        }

        public RdmTaskBase Current
        {
            get
            {
                try
                {
                    lock (syncRoot)
                    {
                        // At -1, or on an emptied list, the indexer throws
                        // ArgumentOutOfRangeException, which is turned into
                        // InvalidOperationException as IEnumerator expects.
                        return items[index];
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new InvalidOperationException(KAE.H(26630));
                }
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            lock (syncRoot)
            {
                // Never moves past the last item. A failed MoveNext leaves the cursor on the last
                // item; with 2 items, index stays 1.
                var next = index + 1;
                if (next < items.Count)
                {
                    index = next;
                    return true;
                }
            }

            return false;
        }

        public void Reset()
        {
            lock (syncRoot)
            {
                index = -1;
            }
        }

        #endregion

        #region ICollection<RdmTaskBase> implementation
        /// <summary>
        /// Gets the number of items in this <see cref="RdmTaskList"/>.
        /// </summary>
        public int Count
        {
            get
            {
                lock (syncRoot)
                {
                    return items.Count;
                }
            }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Returns always <value>False</value>.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Adds given element to the end of this <see cref="RdmTaskList"/>.
        /// </summary>
        /// <param name="task">The element to add</param>
        public void Add(RdmTaskBase task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(KAE.H(26321));
            }

            lock (syncRoot)
            {
                items.Add(task);
            }
        }

        /// <summary>
        /// Add takes syncRoot again inside the loop, which Monitor allows on the same thread. A
        /// null element throws after the earlier elements were added.
        /// </summary>
        public void AddRange(IEnumerable<RdmTaskBase> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(KAE.H(26719));
            }

            lock (syncRoot)
            {
                foreach (var value in tasks)
                {
                    Add(value);
                }

            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                // Reset first, so the cursor is back at -1 for the emptied list.
                Reset();
                items.Clear();
            }
        }

        public bool Contains(RdmTaskBase item)
        {
            lock (syncRoot)
            {
                return items.Contains(item);
            }
        }

        public void CopyTo(RdmTaskBase[] array, int arrayIndex)
        {
            lock (syncRoot)
            {
                items.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(RdmTaskBase item)
        {
            lock (syncRoot)
            {
                // IndexOf uses Equals, so the first equal item is removed.
                var position = items.IndexOf(item);
                if (position < 0)
                {
                    return false;
                }

                // Check if pointed to removed item
                if (position <= index)
                {
                    // Moves the cursor back when the removed item is at or before it, so the next
                    // MoveNext lands on the item that followed. With a, b, c and the cursor on b
                    // (1), removing a gives 0, still on b; removing b also gives 0, and MoveNext
                    // then yields c.
                    index--;
                }
                items.RemoveAt(position);
                return true;
            }
        }
        #endregion

        #region IEnumerable<RdmTaskBase> implementation

        public System.Collections.Generic.IEnumerator<RdmTaskBase> GetEnumerator()
        {
            // Returns this same object, so every enumeration shares the one cursor.
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
    #endregion

    #region Scheduler task

    /// <summary>
    /// Base for tasks bound to a port. It holds an identifier, a port device and a parameter id,
    /// all fixed at construction, and always reports that it can execute.
    /// </summary>
    internal abstract class RdmPortTask : RdmTaskBase
    {
        #region Private members

        /// <summary>
        /// Holds the identifier (e.g. do DevId discovery)
        /// </summary>
        private readonly Torverex.Devices.Rdm.Model.RunTimeModel.RdmIdentifier identifier;

        /// <summary>
        /// Holds the port device.
        /// </summary>
        private readonly OYA port;

        /// <summary>
        /// Holds the parameter id.
        /// This shouldn't be changed after task has been created.
        /// This ID is used to identify the task.
        /// </summary>
        private readonly RdmParameterId parameterId;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="RdmPortTask"/>.
        /// </summary>
        protected RdmPortTask(Torverex.Devices.Rdm.Model.RunTimeModel.RdmIdentifier identifier, OYA portDevice, RdmParameterId parameterId)
        {
            this.identifier   = identifier;
            port = portDevice;
            this.parameterId = parameterId;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the <see cref="Torverex.Devices.Rdm.Model.RunTimeModel.RdmIdentifier"/> for this task.
        /// This ID is used to determine if task need to be performed or skipped.
        /// </summary>
        public Torverex.Devices.Rdm.Model.RunTimeModel.RdmIdentifier Identifier
        {
            get { return identifier; }
        }

        /// <summary>
        /// Gets the <see cref="OYA"/> for this task.
        /// </summary>
        public OYA Port
        {
            get { return port; }
        }

        /// <summary>
        /// Gets the <see cref="RdmParameterId"/> for this task.
        /// This ID is used to identify this task when the new task is adding.
        /// </summary>
        public RdmParameterId ParameterId
        {
            get { return parameterId; }
        }

        /// <summary>
        /// Gets always <value>True</value>.
        /// </summary>
        public override bool CanExecute()
        {
            return true;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap instead of throwing on overflow. A null Port
            // contributes 0, and parameterId is not part of the hash: ((Identifier hash * 397) ^
            // Port hash) * 397 ^ base hash.
            unchecked
            {
                var hashCode = (Identifier.GetHashCode() * 397) ^ (Port != null ? Port.GetHashCode() : 0);
                return (hashCode * 397) ^ base.GetHashCode();
            }
        }

        #endregion
    }
    #endregion
}
