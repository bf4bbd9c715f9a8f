using System;
using System.Threading;
using Torverex.Base.Utils;

namespace A
{
    /// <inheritdoc cref="RdmTaskBase"/>
    internal sealed class RdmConnectionTask : RdmTaskBase, IDisposable
    {
        /// <summary>
        /// Each task belongs to a single connection and queues both its connect and its disconnect
        /// tasks there.
        /// </summary>
        private readonly MKA connection; // The RDM connection all below states refer to
        private readonly CancellationToken cancellationToken; // The any event that signales we should stop sending any RDM messages
        private readonly YKA connectTask; // The connected signal RDM task
        private readonly QKA disconnectTask; // The disconnected signale RDM task
        private readonly uint timeoutMicros; // The required timeout since last process of transmitting task and this task in microseconds.

        private long lastExecutionMicros;
        private bool disposed; // Disposed?

        /// <summary>
        /// Signale delegate to observe when the connection tryed to connect.
        /// </summary>
        public event EventHandler ConnectStarted;

        /// <summary>
        /// Signale delegate to observe when the connection has connected.
        /// </summary>
        public event EventHandler ConnectFinished;

        private readonly ManualResetEventSlim connectedSignal = new ManualResetEventSlim(false); // Yeah, wait for ACK of RDM connected Task...

        /// <summary>
        /// Create a new <see cref="RdmConnectionTask"/> instance
        /// </summary>
        /// <param name="connection">The connection this task belongs to.</param>
        /// <param name="token">The task cancel token.</param>
        /// <param name="connectTask">The RDM connect controller task.</param>
        /// <param name="disconnectTask">The RDM disconnecct controller task </param> 
        /// <param name="timeoutMicros">in microseconds since last call of Query befor this task might get executed again. <see cref="Torverex.Base.Utils.HighResolutionCounter"/></param>
        public RdmConnectionTask(MKA connection, CancellationToken token, YKA connectTask, QKA disconnectTask, uint timeoutMicros = 0)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            if (connectTask == null)
                throw new ArgumentNullException(nameof(connectTask));

            if (disconnectTask == null)
                throw new ArgumentNullException(nameof(disconnectTask));

            this.connection = connection;
            this.cancellationToken = token;
            this.connectTask = connectTask;
            this.disconnectTask = disconnectTask;
            this.timeoutMicros = timeoutMicros;

            this.lastExecutionMicros = 0;
            // The handler is removed again in Dispose, so this task is not kept alive by
            // connectTask and reacts to no further events.
            this.connectTask.V += new EventHandler(this.OnConnected);
        }

        /// <summary>
        /// Destowill the managed resources for this task.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.connectTask.V -= new EventHandler(this.OnConnected);
                // The signal is disposed only after the handler is detached, so a late event
                // cannot call Set on a disposed signal.
                this.connectedSignal.Dispose();
                this.disposed = true;
            }
        }
        
        /// <summary>
        /// Gets a bool if the connection can connect now.
        /// </summary>
        public override bool CanExecute
        {
            get
            {
                // The task may run on its first call, when no timeout is configured, or once
                // timeoutMicros have passed since the previous run finished. Example: last run at
                // 1,000,000 with a timeout of 500,000 makes it ready again from 1,500,000.
                return
                    (this.lastExecutionMicros == 0) || // First call -> do();
                    (this.timeoutMicros == 0) || // no timeout configurated.
                    (HighResolutionCounter.MicrosValue >= (long)(this.lastExecutionMicros + this.timeoutMicros)); // we have to wait for next call...
            }
        }

        /// <summary>
        /// Executes this RDM Task do was SCHEDULED
        /// </summary>
        public override bool Run()
        {
            // ConnectStarted is raised before the connect task is queued, so observers see it
            // ahead of any connect activity.
            this.ConnectStarted?.Invoke(this, null);
            this.connection.E(this.connectTask);
            // The signal is reset after the connect task is queued but before H is called. A
            // connected event raised before the reset would be lost, and the wait would then last
            // until cancellation.
            this.connectedSignal.Reset();
            this.connection.H();
            try
            {
                // This waits until OnConnected fires or the token is cancelled. There is no
                // timeout, so an event that never arrives blocks until cancellation.
                this.connectedSignal.Wait(this.cancellationToken); // Wait for connect...
            }
            catch (OperationCanceledException)
            {
               
            }
            // The disconnect task is queued whether the connect step succeeded or was cancelled,
            // so each run ends with a disconnect.
            this.connection.E(this.disconnectTask); // send disconnect
            this.ConnectFinished?.Invoke(this, null);
            // The time is stamped after the run finishes, so the pacing in H counts from the end
            // of one run to the start of the next.
            this.lastExecutionMicros = HighResolutionCounter.MicrosValue;
            return true;
        }

        private void OnConnected(object sender, EventArgs e)
        {
            // response from rdm task arrived....
            this.connectedSignal.Set();
        }
    }
}
