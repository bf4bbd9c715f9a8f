using System;
using System.Collections.Concurrent;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Sends the line engine's transactions to the controller, one command at a time: a query waits
    /// for its backward frame, a missing answer or a collision is retried up to the transaction's
    /// <see cref="DaliTransaction.MaximumRetries"/> and then recorded; a command waits its
    /// <see cref="DaliCommand.AfterSentWaitTimeInMs"/>. Runs on the engine thread.
    /// </summary>
    internal sealed class DaliTransmitter : IDisposable
    {
        #region Fields

        /// <summary>
        /// How long a query waits for its backward frame (the bus needs 22 Te, the controller and its
        /// connection add their own delay).
        /// </summary>
        public const int AnswerTimeoutMs = 100;

        private readonly DaliLineEngine _lineEngine;
        private readonly ConcurrentQueue<DaliTransaction> _queue = new ConcurrentQueue<DaliTransaction>();
        private DaliTransaction _current;
        private int _commandIndex;
        private int _retries;
        private bool _waitForAnswer;
        private long _deadlineMicros;
        private bool _disposed;

        #endregion

        #region Constructors

        public DaliTransmitter(DaliLineEngine lineEngine)
        {
            _lineEngine = lineEngine ?? throw new ArgumentNullException(nameof(lineEngine));
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while a transaction is being sent or waits in the queue.
        /// </summary>
        public bool IsBusy => _current != null || !_queue.IsEmpty;

        #endregion

        #region Public methods

        /// <summary>
        /// Queues a transaction and, on the engine thread, starts sending at once when idle.
        /// </summary>
        public void SendTransaction(DaliTransaction transaction)
        {
            if (transaction == null || _disposed) return;

            _queue.Enqueue(transaction);
            SendNext();
        }

        /// <summary>
        /// Queues a transaction from any thread; the engine thread sends it.
        /// </summary>
        public void EnqueueTransaction(DaliTransaction transaction)
        {
            if (transaction == null || _disposed) return;

            _queue.Enqueue(transaction);
        }

        /// <summary>
        /// Checks the running timers (answer timeout, wait after a command) and sends what is due.
        /// </summary>
        public void UpdateCounters()
        {
            if (_disposed || _current == null)
            {
                SendNext();
                return;
            }

            if (HighResolutionCounter.Microseconds < _deadlineMicros) return;

            if (_waitForAnswer)
            {
                OnAnswerMissing();
            }
            else
            {
                _commandIndex++;
            }

            SendNext();
        }

        /// <summary>
        /// A frame from the line. A backward frame (8 bits) answers the query that waits; forward
        /// frames (the echo of what was sent, or other senders) are not answers.
        /// </summary>
        public void OnFrameReceived(IDaliCommandFrame frame)
        {
            if (frame == null || _current == null || !_waitForAnswer) return;

            if (frame.BitCount != 8) return;

            if (frame.ReflectionState == BusReflectionState.Collision)
            {
                OnCollision();
            }
            else
            {
                _current.SetResult(_commandIndex, DaliTransaction.CommandResult.Answer, frame.Data[0]);
                _waitForAnswer = false;
                _deadlineMicros = 0;
                _retries = 0;
                _commandIndex++;
            }

            SendNext();
        }

        public void Dispose()
        {
            _disposed = true;
            while (_queue.TryDequeue(out _))
            {
            }

            _current = null;
        }

        #endregion

        #region Private methods

        private void OnAnswerMissing()
        {
            var command = _current.Commands[_commandIndex];
            _waitForAnswer = false;

            // Only a query that must be answered is sent again; for a YES/NO query silence is the
            // answer NO.
            if (command.IsQueryExceptAnswer && _retries < _current.MaximumRetries)
            {
                _retries++;
                return;
            }

            command.IsTimeoutError = true;
            if (command.IsQueryExceptAnswer)
                _current.HasError = true;

            _current.SetResult(_commandIndex, DaliTransaction.CommandResult.NoAnswer, 0);
            _retries = 0;
            _commandIndex++;
        }

        private void OnCollision()
        {
            var command = _current.Commands[_commandIndex];
            _waitForAnswer = false;
            _deadlineMicros = 0;

            // A collision of a value query is sent again; a YES/NO query (e.g. COMPARE) takes it as
            // YES, because at least one device answered.
            if (command.IsQueryExceptAnswer && _retries < _current.MaximumRetries)
            {
                _retries++;
                return;
            }

            if (command.IsQueryExceptAnswer)
                _current.HasError = true;

            _current.SetResult(_commandIndex, DaliTransaction.CommandResult.Collision, 0xFF);
            _retries = 0;
            _commandIndex++;
        }

        /// <summary>
        /// Sends the next command of the current transaction, or finishes it and takes the next
        /// transaction from the queue; stops at the first command that must be waited for.
        /// </summary>
        private void SendNext()
        {
            while (!_disposed)
            {
                if (_current == null)
                {
                    if (!_queue.TryDequeue(out _current)) return;

                    _commandIndex = 0;
                    _retries = 0;
                    _waitForAnswer = false;
                }

                if (_waitForAnswer || HighResolutionCounter.Microseconds < _deadlineMicros) return;

                if (_commandIndex >= _current.Commands.Count)
                {
                    FinishCurrent();
                    continue;
                }

                var command = _current.Commands[_commandIndex];
                if (command.BitCount > 0)
                {
                    if (!_lineEngine.IsConnected)
                    {
                        _current.HasError = true;
                        FinishCurrent();
                        continue;
                    }

                    SendCommand(command);
                }

                if (command.IsQuery)
                {
                    _waitForAnswer = true;
                    _deadlineMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, AnswerTimeoutMs);
                    return;
                }

                _current.SetResult(_commandIndex, DaliTransaction.CommandResult.Sent, 0);
                if (command.AfterSentWaitTimeInMs > 0)
                {
                    _deadlineMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, command.AfterSentWaitTimeInMs);
                    return;
                }

                _commandIndex++;
            }
        }

        private void SendCommand(DaliCommand command)
        {
            command.TimestampInMicros = HighResolutionCounter.Microseconds;
            var frame = new DaliCommandFrame(command.Data0, command.Data1, command.Data2, command.BitCount,
                command.TimestampInMicros, command.IsSendTwice, command.Priority, BusReflectionState.None,
                DaliCommandFrame.GetTickCount(), _lineEngine.LineNo, SignalDirection.ToController);
            _lineEngine.SendDaliCommandFrameToController(frame);
        }

        private void FinishCurrent()
        {
            var transaction = _current;
            _current = null;
            _commandIndex = 0;
            _retries = 0;
            _waitForAnswer = false;
            transaction.IsFinished = true;

            _lineEngine.Devices.OnTransactionFinished(transaction);
            transaction.Observer?.OnTransactionFinished(transaction);
        }

        #endregion
    }
}
