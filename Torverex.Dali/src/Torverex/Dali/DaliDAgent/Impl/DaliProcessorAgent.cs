/*
 * Runs DALI bus transactions one at a time through a state machine and checks every sent frame
 * against what the bus reflects back. SendTransaction and SendTransaction2 queue transactions, and
 * Poll drives the machine. From idle it takes a transaction from either queue, then repeats one
 * cycle: advance to the next frame, send it through the driver, wait for its reflection, and
 * optionally wait for a backward frame. Bus observations arrive through OnBusReflection into
 * m_reflectionQueue, which both wait conditions drain. Retry counters and missing-response flags
 * on each frame decide whether to resend, move on or finish. At the end, the agent marks the
 * transaction Complete, notifies the registered recipients, and commits or rejects the property.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Extensions;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Events.Base;
using Torverex.Events.Contracts;

namespace Torverex.Dali.DaliDAgent.Impl {
    /// <summary>
    /// Provides management for the DALI network bus.
    /// </summary>
    internal sealed class DaliProcessorAgent : QoAgent, IBusReflectionRecipient {
        /// <summary>
        /// Event identifiers.
        /// </summary>
        internal enum DaliAgentEvent : int {
            /// <summary>
            /// These values are matched against the transition table built in AllocateState, so the
            /// event an OnEnter handler returns selects the outgoing transition of its state.
            /// MoveOnIdle is defined from both s1 and s5, and both lead back to idle through
            /// OnResetTransaction.
            /// </summary>
            MoveOnIdle = 0,
            MoveOnTransactionFound = 1,
            MoveOnNextFrame = 2,
            MoveOnRepeatFrame = 3,
            MoveOnSendFrame = 4,
            MoveOnWaitForResponse = 5,
            MoveOnResponse = 6,
            MoveOnSendComplete = 7,
            MoveOnSendFailure = 8,
            MoveOnNoResponse = 9,
            MoveOnTransactionComplete = 10,
            MoveOnWaitComplete = 11
        }

        /// <summary>
        /// FindReflection accepts only the Ok, Delayed, Collision and Error states, so an
        /// interpretation in ReflectionStateNone is dequeued and dropped there. The send condition
        /// reports ReflectionStateNone while it has captured no interpretation.
        /// </summary>
        private const BusReflectionState ReflectionStateNone = (BusReflectionState)0;
        private const BusReflectionState ReflectionStateOk = (BusReflectionState)1;
        private const BusReflectionState ReflectionStateDelayed = (BusReflectionState)2;
        private const BusReflectionState ReflectionStateCollision = (BusReflectionState)3;
        private const BusReflectionState ReflectionStateError = (BusReflectionState)4;

        /// <summary>
        /// SendActiveCommandFrame creates each frame with DirectionUndefined and then sets
        /// DirectionForward on it before handing it to the driver.
        /// </summary>
        private const SignalDirection DirectionUndefined = (SignalDirection)0;
        private const SignalDirection DirectionForward = (SignalDirection)1;

        /// <summary>
        /// Bit count of a DALI backward frame.
        /// </summary>
        private const int BackwardFrameBitCount = 8;

        private static int s_sendQueryErrorRetriesMax;

        private static int s_sendDapcErrorRetriesMax;

        /// <summary>
        /// Command queue.
        /// </summary>
        private readonly ConcurrentQueue<DaliBusTransaction> m_inputQueue;

        /// <summary>
        /// Command queue for DALI 2 commands.
        /// </summary>
        private readonly OrderedAgendaList m_input2Queue;

        /// <summary>
        /// Central DALI controller.
        /// </summary>
        private readonly List<IDaliBusRecipient> m_controller;

        /// <summary>
        /// Device driver (UART) .
        /// </summary>
        private readonly DaliCommunicationManager m_driver;

        /// <summary>
        /// Flag, if the agent is disposed.
        /// </summary>
        private bool m_isDisposed = false;

        /// <summary>
        /// Stop further queries of the current transaction.
        /// </summary>
        private bool m_stopQueries = false;

        /// <summary>
        /// Index of the current response.
        /// </summary>
        private int m_responseIndex = -1;

        /// <summary>
        /// Current active transaction.
        /// </summary>
        private DaliBusTransaction m_currentTransaction;

        /// <summary>
        /// Last transaction Id.
        /// </summary>
        private int m_lastTransactionId;

        /// <summary>
        /// Received bus reflections.
        /// </summary>
        private readonly ConcurrentQueue<DaliBusInterpretation> m_reflectionQueue = new ConcurrentQueue<DaliBusInterpretation>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="driver">DALI device driver.</param>
        internal DaliProcessorAgent(DaliCommunicationManager driver) : base(QBY.K(8609), null) {
            // Every recipient in this list gets OnBusReflectionResult for each finished
            // transaction in OnTransactionComplete.
            m_controller = new List<IDaliBusRecipient>();

            // ConcurrentQueue lets SendTransaction enqueue while OnDequeueTransaction takes items
            // out during state-machine processing.
            m_inputQueue = new ConcurrentQueue<DaliBusTransaction>();

            // SendTransaction2 fills this list. OnDequeueTransaction prefers it over m_inputQueue
            // unless the previous transaction id matches the head of m_inputQueue.
            m_input2Queue = new OrderedAgendaList(100);

            // A value of -1 means no response slot has been filled yet. Both OnResponseReceived
            // and OnNoResponse increment it before writing, so the first result lands at index 0.
            m_responseIndex = -1;

            m_driver = driver;
            m_stopQueries = false;
        }

        /// <summary>
        /// The flag makes repeated calls do nothing after the first one.
        /// </summary>
        public override void Dispose() {
            if (m_isDisposed) {
                return;
            }

            m_isDisposed = true;
            ClearBusVerificationRecipients();
            base.Dispose();
        }

        /// <summary>
        /// OnDequeueTransaction sets this value after activating a transaction and compares it with
        /// the queue heads. That comparison keeps consecutive transactions with the same id coming
        /// from the same queue.
        /// </summary>
        public int LastTransactionId {
            get { return m_lastTransactionId; }
            private set { m_lastTransactionId = value; }
        }

        /// <summary>
        /// Returns the flag, if no bus reflections are pending.
        /// </summary>
        /// <returns>True, if the reflection queue is empty.</returns>
        public bool IsBusEmpty => m_reflectionQueue.IsEmpty;

        /// <inheritdoc/>
        public void OnBusReflection(DaliBusInterpretation interpretation, DaliCommunicationEvent communicationEvent) {
            // The communication event is ignored; only the interpretation is queued, after
            // filtering in EnqueueReflection.
            EnqueueReflection(interpretation);
        }

        /// <summary>
        /// Registers a recipient to verify the messages on the bus.
        /// </summary>
        /// <param name="recipient">Recipient to register.</param>
        public void RegisterBusVerificationRecipient(IDaliBusRecipient recipient) {
            // A null recipient is rejected with an exception instead of being stored.
            if (recipient == null) {
                throw new ArgumentNullException(QBY.K(7538));
            }

            // Adding a recipient that is already registered returns early, so each recipient is
            // notified once per transaction.
            foreach (var d in m_controller) {
                if (d == recipient) {
                    return;
                }
            }

            m_controller.Add(recipient);
        }

        /// <summary>
        /// Removes a registration for message bus monitoring.
        /// </summary>
        /// <param name="recipient">Recipient to register.</param>
        public void UnregisterBusVerificationRecipient(IDaliBusRecipient recipient) {
            // The scan runs from the end and stops at the first match, so it removes at most one
            // entry.
            for (int i = m_controller.Count - 1; i >= 0; i--) {
                if (m_controller[i] == recipient) {
                    m_controller.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes all registrations for message bus monitoring.
        /// </summary>
        public void ClearBusVerificationRecipients() {
            // Dispose also calls this, so recipients are no longer notified after disposal.
            m_controller.Clear();
        }

        /// <summary>
        /// Queues a bus transaction.
        /// </summary>
        /// <param name="transaction">Transaction to queue.</param>
        public void SendTransaction(DaliBusTransaction transaction) {
            // The transaction waits here until the machine is back in idle and
            // OnDequeueTransaction selects this queue.
            m_inputQueue.Enqueue(transaction);
        }

        /// <summary>
        /// Queues a DALI 2 bus transaction.
        /// </summary>
        /// <param name="transaction">Transaction to queue.</param>
        public void SendTransaction2(DaliBusTransaction transaction) {
            // The transaction is added to the ordered list; OnIdle and OnDequeueTransaction treat
            // it like m_inputQueue for wake-up and selection.
            m_input2Queue.Add(transaction);
        }

        /// <inheritdoc/>
        protected override EventState AllocateState() {
            // Action states
            var s = new EventState(QBY.K(8167), new OnEnterEventDelegate(OnIdle));
            // s is idle, s1 decides the next step, s2 checks the frame, s3 waits for the
            // reflection, s4 waits for a response, s5 reports completion and s6 pauses after a
            // failure.
            var s1 = new EventState(QBY.K(8176), new OnEnterEventDelegate(OnDaliTransactionStart));
            var s2 = new EventState(QBY.K(8203), new OnEnterEventDelegate(OnPrepareFrame));
            var s3 = new EventState(QBY.K(8228), new OnEnterEventDelegate(OnAnalyzeInterpretation));
            var s4 = new EventState(QBY.K(8281), new OnEnterEventDelegate(OnAnalyzeResponse));
            var s5 = new EventState(QBY.K(8322), new OnEnterEventDelegate(OnTransactionComplete));
            var s6 = new EventState(QBY.K(8357), new OnEnterEventDelegate(OnWaitComplete));

            // Action state conditions
            s3.ActionStateCondition = new DaliSendFrameValidationActionStateCondition(s3, this);
            // The s3 condition captures the reflection of the sent frame and the s4 condition
            // captures a backward frame or collision. s6 only waits its 40 before OnWaitComplete
            // returns the machine to s1, where retries are evaluated.
            s4.ActionStateCondition = new DaliWaitInterpretationValidationActionStateCondition(s4, this);
            s6.ActionStateCondition = new WaitCondition(s6, 40L);

            // The base class uses IdleState as the starting state, and AllocateState also returns
            // s.
            IdleState = s;

            // These delegates run while a transition is taken, before the target state's OnEnter
            // handler. Most of them change the transaction or frame flags that the next state
            // reads.
            var ce1 = new TransitionActionDelegate(OnResetTransaction);
            var ce2 = new TransitionActionDelegate(OnDequeueTransaction);
            var ce3 = new TransitionActionDelegate(OnNextCommandFrame);
            var ce4 = new TransitionActionDelegate(OnDaliCycle);
            var ce5 = new TransitionActionDelegate(OnSendFrame);
            var ce6 = new TransitionActionDelegate(OnWaitForResponse);
            var ce7 = new TransitionActionDelegate(OnResponseReceived);
            var ce8 = new TransitionActionDelegate(OnSendComplete);
            var ce9 = new TransitionActionDelegate(OnCompleteTransaction);
            var ce10 = new TransitionActionDelegate(OnSendFailure);
            var ce11 = new TransitionActionDelegate(OnNoResponse);
            var ce12 = new TransitionActionDelegate(OnLeaveWait);

            // Clearing the table first keeps entries from an earlier AllocateState call from
            // doubling the transitions.
            Transitions.Clear();
            // The only way out of idle is OnDequeueTransaction, which loads m_currentTransaction
            // before s1 evaluates it.
            Transitions.Add(new EventStateTransitionDescriptor(s, new EventParameters((int)DaliAgentEvent.MoveOnTransactionFound, null), ce2, s1));
            Transitions.Add(new EventStateTransitionDescriptor(s1, new EventParameters((int)DaliAgentEvent.MoveOnNextFrame, null), ce3, s2));
            // A repeat passes through OnDaliCycle, which does nothing, so the read index is
            // unchanged and s2 sends the same frame again.
            Transitions.Add(new EventStateTransitionDescriptor(s1, new EventParameters((int)DaliAgentEvent.MoveOnRepeatFrame, null), ce4, s2));
            Transitions.Add(new EventStateTransitionDescriptor(s1, new EventParameters((int)DaliAgentEvent.MoveOnTransactionComplete, null), ce9, s5));
            Transitions.Add(new EventStateTransitionDescriptor(s1, new EventParameters((int)DaliAgentEvent.MoveOnIdle, null), ce1, s));
            Transitions.Add(new EventStateTransitionDescriptor(s2, new EventParameters((int)DaliAgentEvent.MoveOnSendFrame, null), ce5, s3));
            Transitions.Add(new EventStateTransitionDescriptor(s3, new EventParameters((int)DaliAgentEvent.MoveOnWaitForResponse, null), ce6, s4));
            Transitions.Add(new EventStateTransitionDescriptor(s3, new EventParameters((int)DaliAgentEvent.MoveOnSendComplete, null), ce8, s1));
            // Both a failed send and a missing response end in the s6 pause. s1 then consumes
            // SendRetries or ResponseRetries.
            Transitions.Add(new EventStateTransitionDescriptor(s3, new EventParameters((int)DaliAgentEvent.MoveOnSendFailure, null), ce10, s6));
            Transitions.Add(new EventStateTransitionDescriptor(s4, new EventParameters((int)DaliAgentEvent.MoveOnResponse, null), ce7, s1));
            Transitions.Add(new EventStateTransitionDescriptor(s4, new EventParameters((int)DaliAgentEvent.MoveOnNoResponse, null), ce11, s6));
            Transitions.Add(new EventStateTransitionDescriptor(s6, new EventParameters((int)DaliAgentEvent.MoveOnWaitComplete, null), ce12, s1));
            // After completion the transaction is disposed by OnResetTransaction on the way back
            // to idle.
            Transitions.Add(new EventStateTransitionDescriptor(s5, new EventParameters((int)DaliAgentEvent.MoveOnIdle, null), ce1, s));
            return s;
        }

        /// <summary>
        /// Each call lets the base class run one step of the state machine, so progress depends on
        /// how often Poll is called.
        /// </summary>
        internal void Poll() {
            Action();
        }

        /// <summary>
        /// The driver calls this with the frame it has transmitted. Nothing happens when no frame
        /// is active.
        /// </summary>
        internal void OnCommandFrameSent(Torverex.Dali.Engine.DaliCommandFrame command) {
            if (command == null) {
                throw new ArgumentNullException(QBY.K(8394));
            }
            var c = GetActiveCommandFrame();
            if (c == null) {
                return;
            }

            // Only frames that expect a response reserved a result slot in AddCommandFrame, so
            // others are skipped here.
            if (!c.ExpectFrameResponse) {
                return;
            }

            // The first byte of the sent frame is stored at the next response index, so a later
            // response for the same index overwrites it.
            m_currentTransaction.SetResponseByTransmitIndex(command.Data[0], m_responseIndex + 1);
        }

        /// <summary>
        /// Leaves the wait state.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Wait complete event.</returns>
        private EventParameters OnWaitComplete(object eventDispatcher, ActionStateContext context) {
            // After the s6 pause, the machine returns to s1, which retries or completes depending
            // on the frame flags.
            return new EventParameters((int)DaliAgentEvent.MoveOnWaitComplete, null);
        }

        private void OnLeaveWait(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
        }

        /// <summary>
        /// OnDaliTransactionStart sees this flag and either counts down SendRetries or completes
        /// the transaction with errors.
        /// </summary>
        private void OnSendFailure(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            AgentProcessingData c = GetActiveCommandFrame();
            if (c != null) {
                c.SendFailed = true;
            }
        }

        /// <summary>
        /// A frame that needs no response has then finished, so the missing-response retry branch
        /// in s1 is not taken.
        /// </summary>
        private void OnSendComplete(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            AgentProcessingData c = GetActiveCommandFrame();
            if (c != null) {
                c.IsResponseMissing = false;
            }
        }

        /// <summary>
        /// Queues a received bus reflection.
        /// </summary>
        /// <param name="interpretation">Received reflection.</param>
        private void EnqueueReflection(DaliBusInterpretation interpretation) {
            // Null interpretations and those of the Unknown command set are dropped, so both Find
            // methods only see classified bus traffic.
            if (interpretation == null) {
                return;
            }

            if (interpretation.CommandSetType == DaliBusInterpretation.CommandSet.Unknown) {
                return;
            }

            m_reflectionQueue.Enqueue(interpretation);
        }

        /// <summary>
        /// Searches the reflection of a sent command frame.
        /// </summary>
        /// <param name="frame">Sent command frame.</param>
        /// <returns>Matching reflection or null.</returns>
        private DaliBusInterpretation FindReflection(AgentProcessingData frame) {
            // The loop dequeues until it finds a match, and every skipped entry is lost. For
            // example, if the queue holds A, B and the frame's reflection C, it returns C and A
            // and B are gone. A match needs all three bytes equal and one of the four accepted
            // reflection states.
            while (m_reflectionQueue.TryDequeue(out DaliBusInterpretation r)) {
                if (r.Data[0] == frame.FirstByte && r.Data[1] == frame.SecondByte && r.Data[2] == frame.ThirdByte) {
                    if (r.ReflectionState == ReflectionStateDelayed || r.ReflectionState == ReflectionStateOk
                        || r.ReflectionState == ReflectionStateCollision || r.ReflectionState == ReflectionStateError) {
                        return r;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches a backward frame or a collision.
        /// </summary>
        /// <returns>Response or null.</returns>
        private DaliBusInterpretation FindResponse() {
            while (m_reflectionQueue.TryDequeue(out DaliBusInterpretation r)) {
                // An entry counts as a response if it has the 8-bit backward-frame length or is a
                // collision. Any forward-frame reflections that come first are discarded.
                if (r.BitCount == BackwardFrameBitCount || r.ReflectionState == ReflectionStateCollision) {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Releases the current transaction.
        /// </summary>
        private void ResetActiveTransaction() {
            // Clearing m_responseIndex and m_stopQueries here keeps state of the previous
            // transaction from affecting the next one; disposing also disposes its command frames.
            m_responseIndex = -1;
            m_stopQueries = false;
            if (m_currentTransaction != null) {
                m_currentTransaction.Dispose();
                m_currentTransaction = null;
            }
        }

        /// <summary>
        /// Provides the command frame of the current transaction.
        /// </summary>
        /// <returns>Current command frame or null.</returns>
        private AgentProcessingData GetActiveCommandFrame() {
            // This returns null when there is no transaction or when its read index is before the
            // first frame or past the last one.
            return m_currentTransaction?.GetCurrentCommandFrame();
        }

        /// <summary>
        /// Sends the current command frame via UART.
        /// </summary>
        private void SendActiveCommandFrame() {
            AgentProcessingData c = GetActiveCommandFrame();
            if (c == null) {
                return;
            }
            // Clearing both flags before sending means a resend starts without the outcome of the
            // previous attempt.
            c.IsResponseMissing = false;
            c.SendFailed = false;
            Torverex.Dali.Engine.DaliCommandFrame command = Torverex.Dali.Engine.DaliCommandFrame.CreateCommandFrame(c.FirstByte, c.SecondByte, c.ThirdByte, c.BitCount, c.IsSendTwice, c.Priority, 255, DirectionUndefined);
            command.Direction = DirectionForward;
            m_driver.Send((IDaliCommandFrame)command);
        }

        /// <summary>
        /// Initializes bus reflection, if transactions are available.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Success event.</returns>
        private EventParameters OnIdle(object eventDispatcher, ActionStateContext context) {
            // While both queues are empty, the handler returns null and raises no event.
            if (m_inputQueue.IsEmpty && m_input2Queue.IsEmpty) {
                return null;
            }
            return new EventParameters((int)DaliAgentEvent.MoveOnTransactionFound, null);
        }

        /// <summary>
        /// Decides on the next step of the current transaction.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Response event.</returns>
        private EventParameters OnDaliTransactionStart(object eventDispatcher, ActionStateContext context) {
            // With no current transaction, for example when a dequeue yielded nothing, the machine
            // returns to idle.
            if (m_currentTransaction == null) {
                return new EventParameters((int)DaliAgentEvent.MoveOnIdle, null);
            }

            var c = GetActiveCommandFrame();
            if (c != null) {
                // OnNextCommandFrame sets SendRetries to 2. A first failure drops it to 1 and a
                // second to 0, both resending, and a third failure completes the transaction with
                // HasErrors: three sends in total.
                if (c.SendFailed) {
                    if (c.SendRetries == 0) {
                        m_currentTransaction.HasErrors = true;
                        return new EventParameters((int)DaliAgentEvent.MoveOnTransactionComplete, null);
                    }

                    c.SendRetries--;
                    return new EventParameters((int)DaliAgentEvent.MoveOnRepeatFrame, null);
                } else if (c.IsBusRespondRequired && c.IsResponseMissing) {
                    if (c.ResponseRetries > 0) {
                        c.ResponseRetries--;
                        c.IsResponseMissing = false;
                        return new EventParameters((int)DaliAgentEvent.MoveOnRepeatFrame, null);
                    } else {
                        m_currentTransaction.HasErrors = true;
                        return new EventParameters((int)DaliAgentEvent.MoveOnTransactionComplete, null);
                    }
                } else if (m_stopQueries) {
                    return new EventParameters((int)DaliAgentEvent.MoveOnTransactionComplete, null);
                }
            }

            // The read index starts at -1. With three frames, -1+1 < 3 moves to frame 0, and after
            // frame 2, 2+1 < 3 fails and the transaction completes.
            if (m_currentTransaction.GetReadIndex() + 1 < m_currentTransaction.Count) {
                return new EventParameters((int)DaliAgentEvent.MoveOnNextFrame, null);
            }

            return new EventParameters((int)DaliAgentEvent.MoveOnTransactionComplete, null);
        }

        /// <summary>
        /// Verifies that a command frame is available.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Response event.</returns>
        private EventParameters OnPrepareFrame(object eventDispatcher, ActionStateContext context) {
            // Reaching s2 without an active frame means the read index went past the frames, which
            // is treated as an error.
            if (GetActiveCommandFrame() == null) {
                throw new InvalidOperationException(QBY.K(8432));
            }
            return new EventParameters((int)DaliAgentEvent.MoveOnSendFrame, null);
        }

        /// <summary>
        /// Verifies the reflection of the sent frame.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Success event.</returns>
        private EventParameters OnAnalyzeInterpretation(object eventDispatcher, ActionStateContext context) {
            DaliBusInterpretation interpretation = null;
            {
                // The cast matches the condition attached to s3 in AllocateState; its
                // Interpretation is whatever FindReflection returned before the wait ended.
                var c = (DaliSendFrameValidationActionStateCondition)ActiveState.ActionStateCondition;

                if (c != null) {
                    interpretation = c.Interpretation;
                }
            }

            if (interpretation != null) {
                AgentProcessingData d = GetActiveCommandFrame();

                if (d != null) {
                    // A collision or error in the reflection counts as a failed send and leads to
                    // the s6 pause and a possible resend.
                    if (interpretation.ReflectionState == ReflectionStateCollision || interpretation.ReflectionState == ReflectionStateError) {
                        return new EventParameters((int)DaliAgentEvent.MoveOnSendFailure, null);
                    }

                    // The reflection time becomes the frame's reference point for the 70
                    // late-response check in OnResponseReceived.
                    d.TimestampInMicros = interpretation.TimestampInMicros;

                    if (d.ExpectFrameResponse) {
                        return new EventParameters((int)DaliAgentEvent.MoveOnWaitForResponse, null);
                    } else {
                        return new EventParameters((int)DaliAgentEvent.MoveOnSendComplete, null);
                    }
                }
            }
            return new EventParameters((int)DaliAgentEvent.MoveOnSendFailure, null);
        }

        /// <summary>
        /// Verifies the response of the sent frame.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Response event.</returns>
        private EventParameters OnAnalyzeResponse(object eventDispatcher, ActionStateContext context) {
            DaliBusInterpretation response = null;
            // If the s4 wait timed out without a backward frame or collision, Interpretation is
            // null and the no-response path is taken.
            var c = (DaliWaitInterpretationValidationActionStateCondition)ActiveState.ActionStateCondition;
            if (c != null) {
                response = c.Interpretation;
            }

            if (response != null) {
                // The response travels in DataList, where OnResponseReceived reads it as its first
                // element.
                return new EventParameters((int)DaliAgentEvent.MoveOnResponse, new List<object>() { response });
            }
            return new EventParameters((int)DaliAgentEvent.MoveOnNoResponse, null);
        }

        /// <summary>
        /// Reports the completed transaction.
        /// </summary>
        /// <param name="context">Action State Context.</param>
        /// <returns>Response event.</returns>
        private EventParameters OnTransactionComplete(object eventDispatcher, ActionStateContext context) {
            if (m_currentTransaction != null) {
                // Recipients are notified after OnCompleteTransaction has set Complete, so the
                // transaction's own handlers and PostValue have already run.
                foreach (var c in m_controller) {
                    c.OnBusReflectionResult(m_currentTransaction);
                }
                // HasResults counts stored result bytes. A transaction with no frames expecting a
                // response, or whose slots were removed by a stop, is rejected.
                if (m_currentTransaction.Property != null) {
                    if (m_currentTransaction.HasResults) {
                        m_currentTransaction.Property.Commit();
                    } else {
                        m_currentTransaction.Property.Reject();
                    }
                }
            }
            return new EventParameters((int)DaliAgentEvent.MoveOnIdle, null);
        }

        private void OnResetTransaction(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            ResetActiveTransaction();
        }

        private void OnDequeueTransaction(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            // Any transaction left from a previous pass is disposed before a new one is chosen.
            ResetActiveTransaction();
            if (m_inputQueue.IsEmpty && m_input2Queue.IsEmpty) {
                return;
            }

            DaliProcessorAgent.TransactionUsage u = DaliProcessorAgent.TransactionUsage.NONE;
            // A head id equal to LastTransactionId keeps that queue. For example, if the last id
            // was 7 and m_inputQueue's head is 7, it is dequeued even if the DALI 2 list has
            // entries.
            if (!m_inputQueue.IsEmpty && LastTransactionId == m_inputQueue.First().TransactionId) {
                u = DaliProcessorAgent.TransactionUsage.DAPC;
            } else if (!m_input2Queue.IsEmpty && LastTransactionId == m_input2Queue.Peek().TransactionId) {
                u = DaliProcessorAgent.TransactionUsage.QUERY;
            }

            // Without a matching id, the DALI 2 list wins whenever it holds anything.
            if (u == DaliProcessorAgent.TransactionUsage.NONE) {
                u = m_input2Queue.IsEmpty ? DaliProcessorAgent.TransactionUsage.DAPC : DaliProcessorAgent.TransactionUsage.QUERY;
            }

            switch (u) {
                case DaliProcessorAgent.TransactionUsage.DAPC:
                    m_inputQueue.TryDequeue(out m_currentTransaction);
                    break;
                case DaliProcessorAgent.TransactionUsage.QUERY:
                    m_input2Queue.Dequeue(out m_currentTransaction);
                    break;
                default:
                    return;
            }
            // Setting Active makes the transaction compute its scheduled start from its frames
            // through ScheduleProcess.
            if (m_currentTransaction != null) {
                m_currentTransaction.State = DaliBusTransaction.BusTransactionState.Active;
                LastTransactionId = m_currentTransaction.TransactionId;
            }
        }

        /// <summary>
        /// Intentionally empty; the repeat transition needs no action because the read index must
        /// not move.
        /// </summary>
        private static void OnDaliCycle(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
        }

        private void OnNextCommandFrame(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            if (m_currentTransaction == null) {
                throw new InvalidOperationException(QBY.K(8463));
            }

            // Advancing here is what moves GetCurrentCommandFrame to the new frame, and each new
            // frame gets two send retries.
            AgentProcessingData c = m_currentTransaction.GetNextCommandFrame() ?? throw new InvalidOperationException(QBY.K(8526));
            c.SendRetries = 2;
        }

        private void OnSendFrame(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            SendActiveCommandFrame();
        }

        private static void OnWaitForResponse(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
        }

        private void OnResponseReceived(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            if (m_currentTransaction == null) {
                return;
            }

            // This is the list built in OnAnalyzeResponse; a missing element yields a null
            // response and nothing is recorded.
            List<object> list = p.DataList;
            DaliBusInterpretation response = (DaliBusInterpretation)(list.Count > 0 ? list[0] : null);

            if (response != null) {
                // Anything that is neither an 8-bit backward frame nor a collision is ignored
                // without using a result slot.
                if (response.BitCount != BackwardFrameBitCount && response.ReflectionState != ReflectionStateCollision) {
                    return;
                }

                // A collision still fills a slot with its first byte, and PostValue later reports
                // SignalError because of the flag.
                if (response.ReflectionState == ReflectionStateCollision) {
                    m_currentTransaction.HasCollisions = true;
                }

                // Incrementing before writing makes the slot index follow the order of received
                // responses.
                m_responseIndex++;
                m_currentTransaction.SetResponseByTransmitIndex(response.Data[0], m_responseIndex);

                AgentProcessingData c = GetActiveCommandFrame();
                if (c != null) {
                    // A response more than 70 (added with AddMilliSecondsToMicros) after the
                    // frame's reflection timestamp counts as missing, which lets s1 retry the
                    // frame.
                    if (c.IsBusRespondRequired && response.TimestampInMicros > AgentProcessingData.AddMilliSecondsToMicros(c.TimestampInMicros, 70L)) {
                        c.IsResponseMissing = true;
                    }
                    // A frame that requires a backward frame but received a collision marks the
                    // transaction as failed.
                    if (c.IsBackwardFrameRequired && response.BitCount != BackwardFrameBitCount) {
                        m_currentTransaction.HasErrors = true;
                    }
                }
            }
        }

        private void OnNoResponse(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            if (m_currentTransaction != null) {
                AgentProcessingData c = GetActiveCommandFrame();
                if (c != null) {
                    if (c.IsBusRespondRequired) {
                        c.IsResponseMissing = true;
                    }
                    // Stopping drops all reserved slots after the current index. For example, with
                    // 3 slots and index 0, slots 1 and 2 are removed, leaving 1 result.
                    if (c.StopOnMissingResponse) {
                        m_stopQueries = true;
                        if (m_responseIndex + 1 < m_currentTransaction.QueryResults.Count) {
                            int num = m_currentTransaction.QueryResults.Count - (m_responseIndex + 1);
                            if (num > 0) {
                                m_currentTransaction.QueryResults.RemoveRange(m_responseIndex + 1, num);
                            }
                        }
                    }
                }
                // The missing response still consumes an index and writes 0. After a stop removed
                // the slots, the write finds no slot and returns false.
                m_responseIndex++;
                m_currentTransaction.SetResponseByTransmitIndex(0, m_responseIndex);
            }
        }

        private void OnCompleteTransaction(object eventDispatcher, EventStateTransitionDescriptor transition, EventParameters p) {
            if (m_currentTransaction == null) {
                throw new InvalidOperationException(QBY.K(8463));
            }
            // Setting Complete runs the transaction's registered handlers and, if it has a
            // property and results, its PostValue.
            m_currentTransaction.State = DaliBusTransaction.BusTransactionState.Complete;
        }

        /// <summary>
        /// Waits for the reflection of a sent command frame.
        /// </summary>
        internal sealed class DaliSendFrameValidationActionStateCondition : WaitCondition {
            private readonly DaliProcessorAgent m_agent;

            /// <summary>
            /// 200 is handed to the base WaitCondition as the limit checked by IsTimedOut.
            /// </summary>
            public DaliSendFrameValidationActionStateCondition(EventState state, DaliProcessorAgent agent) : base(state, 200L) {
                if (agent == null) {
                    throw new ArgumentNullException(QBY.K(15740));
                }
                m_agent = agent;
            }

            public BusReflectionState ReflectionState {
                get {
                    if (Interpretation == null) {
                        return ReflectionStateNone;
                    }
                    return Interpretation.ReflectionState;
                }
            }

            public DaliBusInterpretation Interpretation { get; private set; }

            /// <summary>
            /// Waiting ends on timeout, on a captured reflection, or on a collision or error. For
            /// send-twice frames, it continues while the reflection does not show the double send.
            /// </summary>
            public override bool IsWaiting() {
                if (IsTimedOut()) {
                    return false;
                }
                if (Interpretation != null) {
                    return false;
                }

                AgentProcessingData frame = m_agent.GetActiveCommandFrame();
                Interpretation = frame != null ? m_agent.FindReflection(frame) : null;
                if (Interpretation != null) {
                    if (Interpretation.ReflectionState == ReflectionStateError || Interpretation.ReflectionState == ReflectionStateCollision) {
                        return false;
                    }
                    // Each poll after a match sees Interpretation set and stops waiting, so the
                    // second check happens only once.
                    if (frame != null && frame.IsSendTwice) {
                        return !Interpretation.IsSentTwice;
                    }
                }
                return Interpretation == null;
            }

            /// <summary>
            /// Clearing Interpretation keeps a reflection from the previous frame from ending the
            /// next wait immediately.
            /// </summary>
            public override void Reset() {
                base.Reset();
                Interpretation = null;
            }
        }

        /// <summary>
        /// Waits for the response of a sent command frame.
        /// </summary>
        internal sealed class DaliWaitInterpretationValidationActionStateCondition : WaitCondition {
            private readonly DaliProcessorAgent m_agent;

            /// <summary>
            /// 80 is the base WaitCondition's limit for the response wait.
            /// </summary>
            public DaliWaitInterpretationValidationActionStateCondition(EventState state, DaliProcessorAgent agent) : base(state, 80L) {
                if (agent == null) {
                    throw new ArgumentNullException(QBY.K(15740));
                }
                m_agent = agent;
            }

            public DaliBusInterpretation Interpretation { get; private set; }

            /// <summary>
            /// Each poll drains the reflection queue through FindResponse until a backward frame or
            /// collision appears or the time runs out.
            /// </summary>
            public override bool IsWaiting() {
                if (IsTimedOut()) {
                    return false;
                }
                if (Interpretation != null) {
                    return false;
                }
                Interpretation = m_agent.FindResponse();
                return Interpretation == null;
            }

            public override void Reset() {
                base.Reset();
                Interpretation = null;
            }
        }

        /// <summary>
        /// DAPC selects m_inputQueue and QUERY selects m_input2Queue; NONE means no queue head
        /// matched LastTransactionId.
        /// </summary>
        private enum TransactionUsage {
            NONE,
            DAPC,
            QUERY
        }
    }
}
