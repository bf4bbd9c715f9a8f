/*
 * Runs queued DALI command sequences one at a time through a state machine: each command is sent
 * to the line engine, and the echoes and answers that come back from the bus are matched to it.
 * Sequences come from a processor queue and a direct queue. The next one continues the last
 * transaction id if either queue head carries it, and otherwise the direct queue goes first. Bus
 * interpretations enter a concurrent queue through OnNewDaliCommandInterpretion and are drained by
 * two wait conditions, which decide when the confirmation and query-response states stop blocking.
 * Failed commands are resent after a pause until a countdown runs out, query answers are written
 * into the sequence, and observers are told about the finished sequence before it is disposed on
 * the way back to Idle.
 */
using Torverex.Base;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.FiniteStateMachine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Dali.Engine
{
    internal class DaliCommandProcessor : StatesManager, IDaliBusCommandInterpreterObserver
    {
        /// <summary>
        /// Wait limit for the command echo and for the query answer, shared by both wait
        /// conditions; the resend pause is half of it (40 ms), and the late-answer check in
        /// OnTransitionEvaluateQuery also uses it.
        /// </summary>
        private const int CommandTimeoutTimeInMs = 80; 
        /// <summary>
        /// Set on each command when it becomes current, so a command that keeps failing is sent at
        /// most three times: the first send plus two resends.
        /// </summary>
        private const int InitialResendCommandCountValue = 2;

        /// <summary>
        /// Sequences queued through AddProcessorCommandSequence; OnTransitionNextSequence takes
        /// from here when the transaction rule picks it or the direct queue is empty.
        /// </summary>
        private readonly ConcurrentQueue<DaliCommandSequence> _processorCommandSequences;
        /// <summary>
        /// Sequences queued through AddDirectCommandSequence; this queue wins over the processor
        /// queue unless the processor queue head continues the last transaction.
        /// </summary>
        private readonly DaliCommandSequenceQueue _directCommandSequences;
        /// <summary>
        /// Filled from the bus callback and drained only by the two wait conditions while a command
        /// is in flight; drained entries that do not match are dropped.
        /// </summary>
        private readonly ConcurrentQueue<DaliCommandInterpretation> _intrerpretionQueue = new ConcurrentQueue<DaliCommandInterpretation>();

        /// <summary>
        /// Observers told in OnStateSequenceEvaluated; RegisterObserver keeps each instance in the
        /// list at most once.
        /// </summary>
        private readonly List<IDaliCommandProcessor> _observerList;
        private readonly DaliLineEngine _lineEngine;

        /// <summary>
        /// Makes Dispose run its work only on the first call.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Set when a query times out on a command marked DoStopSequenceOnNoAnswer;
        /// OnStateSequenceReady then ends the sequence instead of moving to the next command, and
        /// ResetCommandSequence clears it.
        /// </summary>
        private bool _doStopExecutingCurrentSequence;
        /// <summary>
        /// Position of the last query result written into the current sequence; -1 means none yet,
        /// and it is incremented before each write, so the first answer goes to index 0.
        /// </summary>
        private int _currentQueryResultIndex;
        /// <summary>
        /// Sequence being worked on; set by OnTransitionNextSequence and disposed and cleared by
        /// ResetCommandSequence.
        /// </summary>
        private DaliCommandSequence _currentCommandSequence;

        /// <summary>
        /// Only sets up empty queues and state; the transition table comes from
        /// BuildTransitionsTable.
        /// </summary>
        internal DaliCommandProcessor(DaliLineEngine lineEngine) : base(nameof(DaliCommandProcessor), null)
        {
            _observerList = new List<IDaliCommandProcessor>();
            _processorCommandSequences = new ConcurrentQueue<DaliCommandSequence>();
            _directCommandSequences = new DaliCommandSequenceQueue(100);
            _currentQueryResultIndex = -1;
            _lineEngine = lineEngine;
            _doStopExecutingCurrentSequence = false;
        }

        /// <summary>
        /// Calling this again does nothing; observers are dropped before the base class is
        /// disposed, so no observer is notified afterwards from here.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            UnregisterAllObserver();

            base.Dispose();
        }

        /// <summary>
        /// Transaction id of the last sequence taken from a queue (0 before the first);
        /// OnTransitionNextSequence uses it to keep the sequences of one transaction back to back.
        /// </summary>
        public int LastTransactionId { get; private set; }

        public bool IsInterpretionQueueEmpty => _intrerpretionQueue.IsEmpty;

        /// <summary>
        /// Bus callback; the devices argument is not used, and the interpretation is only queued
        /// for the wait conditions.
        /// </summary>
        public void OnNewDaliCommandInterpretion(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            ProcessBusCommand(interpretation);
        }

        /// <summary>
        /// Duplicates are found by reference, so registering the same instance twice keeps a single
        /// entry.
        /// </summary>
        public void RegisterObserver(IDaliCommandProcessor observer)
        {
            if (observer == null)
            {
                throw new ArgumentNullException(nameof(observer));
            }

            foreach (var currentObserver in _observerList)
            {
                if (currentObserver == observer)
                {
                    return;
                }
            }

            _observerList.Add(observer);
        }

        /// <summary>
        /// Searches from the end and removes one match at most; an observer that is not registered,
        /// or null, leaves the list unchanged.
        /// </summary>
        public void UnregisterObserver(IDaliCommandProcessor observer)
        {
            for (var i = _observerList.Count - 1; i >= 0; i--)
            {
                if (_observerList[i] == observer)
                {
                    _observerList.RemoveAt(i);

                    break;
                }
            }
        }

        public void UnregisterAllObserver()
        {
            _observerList.Clear();
        }
        public void AddProcessorCommandSequence(DaliCommandSequence commandSequence)
        {
            _processorCommandSequences.Enqueue(commandSequence);
        }

        public void AddDirectCommandSequence(DaliCommandSequence commandSequence)
        {
            _directCommandSequences.Enqueue(commandSequence);
        }

        /// <summary>
        /// Result of the queue choice in OnTransitionNextSequence; None means the last transaction
        /// id matched neither queue head.
        /// </summary>
        private enum PreferedQueue
        {
            None = 0,
            ProcessorQueue = 1,
            DirectCue = 2
        }

        internal enum TransitionEvents
        {
            OnIdle,
            OnNextSequence,
            OnNextCommand,
            OnResendCommand,
            OnSendCommand,
            OnWaitForQueryResponse,
            OnEvaluateQuery,
            OnEvaluateCommand,
            OnCommandError,
            OnQueryTimeout,
            OnEvaluateSequence,
            OnDoNothing
        }

        /// <summary>
        /// Flow: Idle -&gt; SequenceReady -&gt; CommandReady -&gt; WaitForCommandConfirmation, then
        /// either back to SequenceReady, on to WaitForQueryResponse for queries, or on to
        /// WaitForResendPause on error. SequenceReady also leads to SequenceEvaluated, which
        /// returns to Idle. Each state action returns the event that picks its outgoing transition.
        /// </summary>
        protected override State BuildTransitionsTable()
        {
            var idle = new State("Idle", OnStateIdle);

            var sequenceReady = new State("SequenceReady", OnStateSequenceReady);

            var commandReady = new State("CommandReady", OnStateCommandReady);

            var waitForCommandConfirmation = new State("WaitForCommandConfirmation", OnStateWaitForCommandConfirmation);
            // This condition keeps the state blocked until a matching echo arrives or 80 ms pass,
            // and adds 80 ms once for send-twice commands.
            waitForCommandConfirmation.ActionStateCondition = new WaitForCommandConfirmationStateCondition(waitForCommandConfirmation, this, CommandTimeoutTimeInMs);

            var waitForQueryResponse = new State("WaitForQueryResponse", OnStateWaitForQueryResponse);
            // Blocks until an 8-bit answer or a collision is dequeued, or 80 ms pass.
            waitForQueryResponse.ActionStateCondition = new WaitForQueryResponseStateCondition(waitForQueryResponse, this, CommandTimeoutTimeInMs);

            var sequenceEvaluated = new State("SequenceEvaluated", OnStateSequenceEvaluated);

            var waitForResendPause = new State("WaitForResendPause", OnStateWaitForResendPause);
            // Plain timed condition giving the bus a 40 ms gap (80 / 2) before SequenceReady
            // decides on a resend.
            waitForResendPause.ActionStateCondition = new StateCondition(waitForResendPause, CommandTimeoutTimeInMs / 2);

            // Idle is both the state the machine starts in and the state every finished or empty
            // sequence returns to.
            IdleState = idle;

            // transits actions
            TransitionAction transitionActionIdle = OnTransitionIdle;
            TransitionAction transitionActionNextSequence = OnTransitionNextSequence;
            TransitionAction transitionActionNextCommand = OnTransitionNextCommand;
            TransitionAction transitionActionResendCommand = OnTransitionResendCommand;
            TransitionAction transitionActionSendCommand = OnTransitionSendCommand;
            TransitionAction transitionActionWaitForQuery = OnTransitionWaitForQueryResponse;
            TransitionAction transitionActionEvaluateQuery = OnTransitionEvaluateQuery;
            TransitionAction transitionActionEvaluateCommand = OnTransitionEvaluateCommand;
            TransitionAction transitionActionEvaluateSequence = OnTransitionEvaluateSequence;
            TransitionAction transitionActionCommandError = OnTransitionCommandError;
            TransitionAction transitionActionQueryTimeout = OnTransitionQueryTimeout;
            TransitionAction transitionActionDoNothing = OnTransitionDoNothing;

            // build transition table
            Transitions.Clear();
            // Idle only leaves through OnNextSequence, which OnStateIdle raises when either queue
            // holds a sequence.
            Transitions.Add(new Transition(idle, new TransitionEventArgs((int)TransitionEvents.OnNextSequence), transitionActionNextSequence, sequenceReady));
            Transitions.Add(new Transition(sequenceReady, new TransitionEventArgs((int)TransitionEvents.OnNextCommand), transitionActionNextCommand, commandReady));
            // A resend goes to CommandReady without taking the next command, so the same command
            // is sent again.
            Transitions.Add(new Transition(sequenceReady, new TransitionEventArgs((int)TransitionEvents.OnResendCommand), transitionActionResendCommand, commandReady));
            Transitions.Add(new Transition(sequenceReady, new TransitionEventArgs((int)TransitionEvents.OnEvaluateSequence), transitionActionEvaluateSequence, sequenceEvaluated));
            Transitions.Add(new Transition(sequenceReady, new TransitionEventArgs((int)TransitionEvents.OnIdle), transitionActionIdle, idle));
            Transitions.Add(new Transition(commandReady, new TransitionEventArgs((int)TransitionEvents.OnSendCommand), transitionActionSendCommand, waitForCommandConfirmation));
            Transitions.Add(new Transition(waitForCommandConfirmation, new TransitionEventArgs((int)TransitionEvents.OnWaitForQueryResponse), transitionActionWaitForQuery, waitForQueryResponse));
            Transitions.Add(new Transition(waitForCommandConfirmation, new TransitionEventArgs((int)TransitionEvents.OnEvaluateCommand), transitionActionEvaluateCommand, sequenceReady));
            // Errors do not resend at once: they wait out the pause, and SequenceReady then checks
            // the countdown.
            Transitions.Add(new Transition(waitForCommandConfirmation, new TransitionEventArgs((int)TransitionEvents.OnCommandError), transitionActionCommandError, waitForResendPause));
            Transitions.Add(new Transition(waitForQueryResponse, new TransitionEventArgs((int)TransitionEvents.OnEvaluateQuery), transitionActionEvaluateQuery, sequenceReady));
            // A query timeout also goes through the pause, so SequenceReady can resend the query
            // or end the sequence.
            Transitions.Add(new Transition(waitForQueryResponse, new TransitionEventArgs((int)TransitionEvents.OnQueryTimeout), transitionActionQueryTimeout, waitForResendPause));
            Transitions.Add(new Transition(waitForResendPause, new TransitionEventArgs((int)TransitionEvents.OnDoNothing), transitionActionDoNothing, sequenceReady));
            Transitions.Add(new Transition(sequenceEvaluated, new TransitionEventArgs((int)TransitionEvents.OnIdle), transitionActionIdle, idle));

            return idle;
        }

        /// <summary>
        /// Entry point that advances the machine, delegating to the base class ExecuteStates.
        /// </summary>
        internal void Execute()
        {
            ExecuteStates();
        }

        /// <summary>
        /// Writes the first data byte at the current result index without incrementing it, so it
        /// overwrites the last stored answer instead of adding one; ignored when no command is
        /// current or the current command is not a query.
        /// </summary>
        internal void EvaluateQuery(DaliCommandFrame commandFrame)
        {
            if (commandFrame == null)
            {
                throw new ArgumentNullException(nameof(commandFrame));
            }

            var daliCommand = GetCurrentDaliCommand();

            if (daliCommand == null)
            {
                return;
            }

            if (!daliCommand.IsQuery)
            {
                return;
            }

            _currentCommandSequence.UpdateQueryResult(commandFrame.Data[0], _currentQueryResultIndex);
        }

        #region state conditions

        /// <summary>
        /// Decides when WaitForCommandConfirmation may run its action: on timeout, on a collision
        /// echo, or once a usable echo of the current command is found.
        /// </summary>
        internal class WaitForCommandConfirmationStateCondition : StateCondition
        {
            private readonly DaliCommandProcessor _processor;
            /// <summary>
            /// Makes the extra wait for send-twice commands happen only once per entry into the
            /// state; reset in OnInitializeBeforeEnterState.
            /// </summary>
            private bool _isSendTwiceBlockTimeTwiceExtended;

            public WaitForCommandConfirmationStateCondition(State assignedState, DaliCommandProcessor processor, long initialBlockingTimeInMs) : base(assignedState, initialBlockingTimeInMs)
            {
                _processor = processor ?? throw new ArgumentNullException(nameof(processor));
                _isSendTwiceBlockTimeTwiceExtended = false;
            }

            public BusReflectionState ReflectionState => Interpretation?.ReflectionState ?? BusReflectionState.Unknown;

            public DaliCommandInterpretation Interpretation {  get; private set; }

            /// <summary>
            /// Each call drains the interpretation queue again and replaces Interpretation, so the
            /// state action sees the echo from the final call. For a send-twice command the first
            /// echo adds 80000 µs to the deadline once, and blocking goes on until an echo reports
            /// IsSentTwice. A collision stops blocking at once so the error path can run.
            /// </summary>
            public override bool IsBlocking()
            {
                if (IsTimeout())
                {
                    return false;
                }

                var currentCommand = _processor.GetCurrentDaliCommand();

                Interpretation = currentCommand != null ? _processor.IsBusEchoCommandInInterpretionQueue(currentCommand) : null;

                if (Interpretation != null)
                {
                    if (Interpretation.ReflectionState == BusReflectionState.Collision)
                    {
                        return false;
                    }

                    if (currentCommand != null && currentCommand.IsSendTwice)
                    {
                        if (!_isSendTwiceBlockTimeTwiceExtended)
                        {
                            _isSendTwiceBlockTimeTwiceExtended = true;

                            // CommandTimeoutTimeInMs is in milliseconds and the deadline in
                            // microseconds, hence the factor 1000: 80 ms becomes 80000 µs.
                            BlockingUntilMicros += CommandTimeoutTimeInMs * 1000;
                        }

                        return !Interpretation.IsSentTwice;
                    }
                }

                return Interpretation == null;
            }

            public override void OnInitializeBeforeEnterState()
            {
                _isSendTwiceBlockTimeTwiceExtended = false;

                base.OnInitializeBeforeEnterState();
            }

            public override void OnFinalizeAfterExitState()
            {
                base.OnFinalizeAfterExitState();

                // Cleared on exit so a later entry into the state cannot act on an old echo.
                Interpretation = null;
            }
        }

        internal class WaitForQueryResponseStateCondition : StateCondition
        {
            private readonly DaliCommandProcessor _processor;

            public WaitForQueryResponseStateCondition(State assignedState, DaliCommandProcessor processor, long initialBlockingTimeInMs) : base(assignedState, initialBlockingTimeInMs)
            {
                _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            }

            public DaliCommandInterpretation Interpretation { get; private set; }

            /// <summary>
            /// Unlike the confirmation condition, the first answer found is kept and not searched
            /// again until the state is left.
            /// </summary>
            public override bool IsBlocking()
            {
                if (IsTimeout())
                {
                    return false;
                }

                if (Interpretation != null)
                {
                    return false;
                }

                Interpretation = _processor.IsQueryResponseInInterpretionQueue();

                return Interpretation == null;
            }

            public override void OnFinalizeAfterExitState()
            {
                base.OnFinalizeAfterExitState();

                Interpretation = null;
            }
        }

        #endregion

        #region state actions

        /// <summary>
        /// The pause has no work of its own; once its timed condition lets it run it always returns
        /// to SequenceReady.
        /// </summary>
        private TransitionEventArgs OnStateWaitForResendPause(object sender, StateEventArgs eventargs)
        {
            return new TransitionEventArgs((int)TransitionEvents.OnDoNothing);
        }

        #endregion
               
        #region transition actions

        private void OnTransitionDoNothing(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /// <summary>
        /// Marks the command so OnStateSequenceReady, after the pause, decides between resending
        /// and failing the sequence.
        /// </summary>
        private void OnTransitionCommandError(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var currentDaliCommand = GetCurrentDaliCommand();

            if (currentDaliCommand != null)
            {
                currentDaliCommand.IsCommandError = true;
            }
        }

        /// <summary>
        /// A confirmed non-query command clears its timeout flag so SequenceReady moves on instead
        /// of treating it as failed.
        /// </summary>
        private void OnTransitionEvaluateCommand(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var currentDaliCommand = GetCurrentDaliCommand();

            if (currentDaliCommand != null)
            {
                currentDaliCommand.IsTimeoutError = false;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Event commands and null never reach the queue, so the wait conditions only see command
        /// echoes and answers.
        /// </summary>
        private void ProcessBusCommand(DaliCommandInterpretation interpretation)
        {
            if (interpretation == null)
            {
                return;
            }

            if (interpretation.IsEventCommand)
            {
                return;
            }

            _intrerpretionQueue.Enqueue(interpretation);
        }

        /// <summary>
        /// Dequeues until all three data bytes equal the command's and the reflection state is
        /// FrameError, Success, Collision or Timeout; every other entry dequeued on the way is
        /// lost. Returns null when the queue runs empty.
        /// </summary>
        private DaliCommandInterpretation IsBusEchoCommandInInterpretionQueue(DaliCommand command)
        {
            while (_intrerpretionQueue.TryDequeue(out var interpretation))
            {
                if (interpretation.Data[0] == command.Data0 && interpretation.Data[1] == command.Data1 && interpretation.Data[2] == command.Data2)
                {
                    if (interpretation.ReflectionState == BusReflectionState.FrameError
                        || interpretation.ReflectionState == BusReflectionState.Success
                        || interpretation.ReflectionState == BusReflectionState.Collision
                        || interpretation.ReflectionState == BusReflectionState.Timeout)
                    {
                        return interpretation;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first 8-bit frame or collision as the answer and throws away everything before
        /// it.
        /// </summary>
        private DaliCommandInterpretation IsQueryResponseInInterpretionQueue()
        {
            while (_intrerpretionQueue.TryDequeue(out var interpretation))
            {
                if (interpretation.BitCount == 8 || interpretation.ReflectionState == BusReflectionState.Collision)
                {
                    return interpretation;
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes the finished sequence and clears the query index and stop flag, so the next
        /// sequence starts at result index -1.
        /// </summary>
        private void ResetCommandSequence()
        {
            _currentQueryResultIndex = -1;
            _doStopExecutingCurrentSequence = false;

            if (_currentCommandSequence != null)
            {
                _currentCommandSequence.Dispose();
                _currentCommandSequence = null;
            }
        }

        private DaliCommand GetCurrentDaliCommand()
        {
            return _currentCommandSequence?.GetCurrentDaliCommand();
        }

        /// <summary>
        /// Clears both error flags before each send, so a resend starts with no error left from the
        /// failed attempt.
        /// </summary>
        private void SendCurrentDaliCommandToController()
        {
            var daliCommand = GetCurrentDaliCommand();

            if(daliCommand == null)
            {
                return;
            }

            daliCommand.IsTimeoutError = false;
            daliCommand.IsCommandError = false;

            var commandFrame = DaliCommandFrame.CreateCommandFrame(daliCommand.Data0, daliCommand.Data1, daliCommand.Data2, daliCommand.BitCount, daliCommand.IsSendTwice, daliCommand.Priority, 50);
            commandFrame.Direction = SignalDirection.ToController;
           _lineEngine.SendDaliFrameToController(commandFrame);
        }

        #endregion

        #region remaining state actions

        /// <summary>
        /// Returns null rather than an event while both queues are empty, so nothing is dequeued
        /// until a sequence is added.
        /// </summary>
        private TransitionEventArgs OnStateIdle(object sender, StateEventArgs stateEventArgs)
        {
            if (_processorCommandSequences.IsEmpty && _directCommandSequences.IsEmpty)
            {
                return null;
            }

            return new TransitionEventArgs((int)TransitionEvents.OnNextSequence);
        }

        /// <summary>
        /// Checks run in a fixed order: command error and its resend countdown, then query timeout
        /// and its countdown, then the stop flag, then the index test. While no command is current
        /// yet, only the index test applies. Example: three commands with index 2 current gives 3
        /// &lt; 3 false, so the sequence is evaluated.
        /// </summary>
        private TransitionEventArgs OnStateSequenceReady(object sender, StateEventArgs stateEventArgs)
        {
            if (_currentCommandSequence == null)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnIdle);
            }

            var daliCommand = GetCurrentDaliCommand();

            if (daliCommand != null)
            {
                if (daliCommand.IsCommandError)
                {
                    // With a countdown of 2 the command is resent at 2 -> 1 and at 1 -> 0, and the
                    // third failure lands here and marks the sequence as failed.
                    if (daliCommand.ResendCommandCountDown == 0)
                    {
                        _currentCommandSequence.HasErrors = true;

                        return new TransitionEventArgs((int)TransitionEvents.OnEvaluateSequence);
                    }

                    daliCommand.ResendCommandCountDown--;

                    return new TransitionEventArgs((int)TransitionEvents.OnResendCommand);
                }

                // A late or missing answer is retried while ResendQueryCountDown lasts; that
                // countdown is not set in this class.
                if (daliCommand.IsQueryExceptAnswer && daliCommand.IsTimeoutError)
                {
                    if (daliCommand.ResendQueryCountDown > 0)
                    {
                       daliCommand.ResendQueryCountDown--;
                       daliCommand.IsTimeoutError = false;

                       return new TransitionEventArgs((int)TransitionEvents.OnResendCommand);
                    }

                    _currentCommandSequence.HasErrors = true;
                    return new TransitionEventArgs((int)TransitionEvents.OnEvaluateSequence);
                }

                if (_doStopExecutingCurrentSequence)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnEvaluateSequence);
                }
            }

            // Moving to the next command needs another command after the current index; otherwise
            // the sequence is complete.
            if (_currentCommandSequence.GetCurrentDaliCommandIndex() + 1 < _currentCommandSequence.CommandsCount)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnNextCommand);
            }
            else
            {
                return new TransitionEventArgs((int)TransitionEvents.OnEvaluateSequence);
            }
        }

        /// <summary>
        /// Reaching this state without a current command means the sequence index is broken, so it
        /// throws rather than sending nothing.
        /// </summary>
        private TransitionEventArgs OnStateCommandReady(object sender, StateEventArgs stateEventArgs)
        {
            if (GetCurrentDaliCommand() == null)
            {
                throw new InvalidOperationException("command is null");
            }

            return new TransitionEventArgs((int)TransitionEvents.OnSendCommand);
        }

        /// <summary>
        /// No command, a timeout, a collision or timeout echo, or no echo at all leads to the error
        /// path. FrameError and Success echoes count as confirmed, and their bus timestamp is
        /// stored on the command for the late-answer check. A confirmed query then waits for its
        /// answer; other commands are evaluated.
        /// </summary>
        private TransitionEventArgs OnStateWaitForCommandConfirmation(object sender, StateEventArgs stateEventArgs)
        {
            var command = GetCurrentDaliCommand();

            if (command == null)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnCommandError);
            }

            if (stateEventArgs.IsTimeout)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnCommandError);
            }

            DaliCommandInterpretation interpretation = null;
            // The cast holds because BuildTransitionsTable gives this state a
            // WaitForCommandConfirmationStateCondition.
            var state = (WaitForCommandConfirmationStateCondition)ActiveState.ActionStateCondition;
            if (state != null)
            {
                interpretation = state.Interpretation;
            }

            if (interpretation != null)
            {
                if (interpretation.ReflectionState == BusReflectionState.Collision || interpretation.ReflectionState == BusReflectionState.Timeout)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnCommandError);
                }

                command.TimestampInMicros = interpretation.TimestampInMicros;

                if (command.IsQuery)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnWaitForQueryResponse);
                }
                else
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnEvaluateCommand);
                }
            }
            else
            {
                return new TransitionEventArgs((int)TransitionEvents.OnCommandError);
            }
        }

        /// <summary>
        /// The answer goes to OnTransitionEvaluateQuery through the event's data list; with no
        /// answer kept, the condition ended by timeout.
        /// </summary>
        private TransitionEventArgs OnStateWaitForQueryResponse(object sender, StateEventArgs stateEventArgs)
        {
            DaliCommandInterpretation interpretation = null;
            var state = (WaitForQueryResponseStateCondition)ActiveState.ActionStateCondition;
            if (state != null)
            {
                interpretation = state.Interpretation;
            }

            if (interpretation != null)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnEvaluateQuery, new List<object> { interpretation });
            }
            else
            {
                return new TransitionEventArgs((int)TransitionEvents.OnQueryTimeout);
            }
        }

        /// <summary>
        /// Observers and the property events run while the sequence is still alive; the OnIdle
        /// transition that follows disposes it.
        /// </summary>
        private TransitionEventArgs OnStateSequenceEvaluated(object sender, StateEventArgs stateEventArgs)
        {
            if (_currentCommandSequence != null)
            {
                foreach (var observer in _observerList)
                {
                    observer.OnCommandSequenceEvaluated(_currentCommandSequence);
                }

                // Query sequences report the property as read from the device and all other
                // sequences as written to it.
                if (_currentCommandSequence.Property != null)
                {
                    if (_currentCommandSequence.IsQuery)
                    {
                        _currentCommandSequence.Property.FirePropertyIsReadFromDevice();
                    }
                    else
                    {
                        _currentCommandSequence.Property.FirePropertyIsWrittenToDevice();
                    }
                }
            }
            return new TransitionEventArgs((int)TransitionEvents.OnIdle);
        }

        #endregion

        #region remaining transition actions

        private void OnTransitionIdle(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            ResetCommandSequence();
        }

        /// <summary>
        /// Queue choice example: with LastTransactionId 7, processor head 7 and direct head 9, the
        /// processor queue is used so transaction 7 goes on; if neither head has 7, the direct
        /// queue is used when it is not empty. The sequence is marked Processing and its
        /// transaction id recorded.
        /// </summary>
        private void OnTransitionNextSequence(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            ResetCommandSequence();

            if (_processorCommandSequences.IsEmpty && _directCommandSequences.IsEmpty)
            {
                return;
            }

            PreferedQueue prefereQueue = PreferedQueue.None;

            // Only the queue heads are compared; a sequence of the same transaction further back
            // waits its turn.
            if (!_processorCommandSequences.IsEmpty && LastTransactionId == _processorCommandSequences.First().TransactionId)
            {
                prefereQueue = PreferedQueue.ProcessorQueue;
            }
            else if (!_directCommandSequences.IsEmpty && LastTransactionId == _directCommandSequences.First().TransactionId)
            {
                prefereQueue = PreferedQueue.DirectCue;
            }

            if(prefereQueue == PreferedQueue.None)
            {
                prefereQueue = !_directCommandSequences.IsEmpty ? PreferedQueue.DirectCue : PreferedQueue.ProcessorQueue;
            }

            switch (prefereQueue)
            {
                case PreferedQueue.ProcessorQueue:
                    _processorCommandSequences.TryDequeue(out _currentCommandSequence);
                    break;

                case PreferedQueue.DirectCue:
                    _directCommandSequences.TryDequeue(out _currentCommandSequence);
                    break;
            }

            if (_currentCommandSequence != null)
            {
                _currentCommandSequence.State = DaliCommandSequence.ProcessState.Processing;

                LastTransactionId = _currentCommandSequence.TransactionId;
            }
        }

        /// <summary>
        /// Intentionally empty: a resend keeps the current command and its counters, and the
        /// countdown is decremented in OnStateSequenceReady.
        /// </summary>
        private static void OnTransitionResendCommand(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Moves the sequence to its next command and gives it a full resend countdown, so each
        /// command gets its own retries.
        /// </summary>
        private void OnTransitionNextCommand(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            if (_currentCommandSequence == null)
            {
                throw new InvalidOperationException("_currentCommandSequence is null");
            }

            var daliCommand = _currentCommandSequence.GetNextDaliCommand();

            if (daliCommand == null)
            {
                throw new InvalidOperationException("there is no valid next DaliCommand object");
            }

            daliCommand.ResendCommandCountDown = InitialResendCommandCountValue;
        }

        private void OnTransitionSendCommand(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            SendCurrentDaliCommandToController();
        }

        private static void OnTransitionWaitForQueryResponse(object sender, Transition transition, TransitionEventArgs eventargs)
        {           
        }

        /// <summary>
        /// Only 8-bit answers and collisions are accepted; a collision marks the sequence but still
        /// stores a result. Each accepted answer takes the next result index. For QueryExceptAnswer
        /// commands, an answer whose timestamp is beyond the limit
        /// DaliCommand.AddMilliSecondsToMicros derives from the echo timestamp and 80 ms sets
        /// IsTimeoutError, which SequenceReady treats like a missing answer.
        /// </summary>
        private void OnTransitionEvaluateQuery(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            if (_currentCommandSequence == null)
            {
                return;
            }

            var dataList = eventArgs.DataList;
            var interpretation = dataList.Count > 0 ? (DaliCommandInterpretation)dataList[0] : null;

            if (interpretation != null)
            {
                if (interpretation.BitCount != 8 && interpretation.ReflectionState != BusReflectionState.Collision)
                {
                    //unexpected backward frame
                    return;
                }

                if (interpretation.ReflectionState == BusReflectionState.Collision)
                {
                    _currentCommandSequence.HasCollisions = true;
                }


                _currentQueryResultIndex++;

                _currentCommandSequence.UpdateQueryResult(interpretation.Data[0], _currentQueryResultIndex);

                var currentDaliCommand = GetCurrentDaliCommand();

                if (currentDaliCommand != null)
                {
                    //QueryExceptAnswer = QueryExceptYes -> if response after timeout
                    if (currentDaliCommand.IsQueryExceptAnswer)
                    {
                        if (interpretation.TimestampInMicros > DaliCommand.AddMilliSecondsToMicros(currentDaliCommand.TimestampInMicros, CommandTimeoutTimeInMs))
                        {
                            currentDaliCommand.IsTimeoutError = true;
                        }
                    }

                    if (currentDaliCommand.IsQueryWithoutExceptAnswer)
                    {
                        // Past the filter above, a non-8-bit interpretation can only be a
                        // collision, so this marks collided answers of queries without a
                        // QueryExceptAnswer as sequence errors.
                        if (interpretation.BitCount != 8)
                        {
                            _currentCommandSequence.HasErrors = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing answer still takes a result slot, filled with 0. If the command stops the
        /// sequence on no answer, results beyond the next slot are removed first. Example: 5
        /// results and index 1 gives count 5 - 2 = 3, so indices 2 to 4 are removed, then index 2
        /// receives 0.
        /// </summary>
        private void OnTransitionQueryTimeout(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            if (_currentCommandSequence == null)
            {
                return;
            }

            var currentDaliCommand = GetCurrentDaliCommand();

            if (currentDaliCommand != null)
            {
                if (currentDaliCommand.IsQueryExceptAnswer)
                {
                    currentDaliCommand.IsTimeoutError = true;
                }

                if (currentDaliCommand.DoStopSequenceOnNoAnswer)
                {
                    _doStopExecutingCurrentSequence = true;

                    if(_currentQueryResultIndex + 1 < _currentCommandSequence.QueryResults.Count)
                    {
                        var count = _currentCommandSequence.QueryResults.Count - (_currentQueryResultIndex + 1);

                        if (count > 0)
                        {
                            _currentCommandSequence.QueryResults.RemoveRange(_currentQueryResultIndex + 1, count);
                        }
                    }                   
                }
            }

            _currentQueryResultIndex++;
            _currentCommandSequence.UpdateQueryResult(0, _currentQueryResultIndex);
        }

        /// <summary>
        /// Marks the sequence Evaluated before SequenceEvaluated notifies observers, so they see
        /// the final state.
        /// </summary>
        private void OnTransitionEvaluateSequence(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            if (_currentCommandSequence == null)
            {
                throw new InvalidOperationException("_currentCommandSequence is null");
            }

            _currentCommandSequence.State = DaliCommandSequence.ProcessState.Evaluated;
        }

        #endregion
    }
}
