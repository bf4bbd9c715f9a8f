using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.DaliDAgent.Impl {
    /// <summary>
    /// Provides the mapping and processing of DALI 1 caches.
    /// </summary>
    internal class DaliBusTransaction : IDisposable {
        /// <summary>
        /// Maps transmit indices to response indices.
        /// </summary>
        public readonly List<int> TransmitIndexMap = new List<int>();
        /// <summary>
        /// All command frames of interest.
        /// </summary>
        private readonly List<AgentProcessingData> m_commandFrame;
        /// <summary>
        /// Event handlers for post response operations.
        /// </summary>
        private readonly List<IDaliBusEventHandler> m_eventHandlers;

        /// <summary>
        /// A read index to analyse received data in a controlled manner.
        /// </summary>
        private int m_readIndex;

        /// <summary>
        /// Processing state.
        /// </summary>
        private BusTransactionState m_state;

        /// <summary>
        /// Schedules the execution of the command.
        /// </summary>
        private long m_startTimeInMicros;

        /// <summary>
        /// Queue element of the transaction.
        /// </summary>
        public TransactionQueueElement ResponseQueue;

        /// <summary>
        /// Flag, if instance is disposed.
        /// </summary>
        private bool m_isDisposed;

        /// <summary>
        /// Byte order of multi byte results.
        /// </summary>
        public ByteOrder ResultByteOrder;

        /// <summary>
        /// Constructor for a bus transaction.
        /// </summary>
        /// <param name="property">Property (=Address).</param>
        /// <param name="transactionId">Bus transaction identifier.</param>
        /// <param name="responseQueue">Queue element of transaction.</param>
        internal DaliBusTransaction(DataProperty property, int transactionId, TransactionQueueElement responseQueue = null) {
            State = BusTransactionState.Idle;
            m_eventHandlers = new List<IDaliBusEventHandler>();
            m_startTimeInMicros = 0L;
            Property = property;
            TransactionId = transactionId;
            QueryResults = new List<byte>();
            m_commandFrame = new List<AgentProcessingData>();
            m_readIndex = -1;
            SequenceId = (uint)SequenceNumber.GetNextSequenceId();
            HasCollisions = false;
            ResponseQueue = responseQueue;
            ResultByteOrder = ByteOrder.LowByteFirst;
        }

        /// <summary>
        /// Disposed the instance.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Disposed the instance.
        /// </summary>
        /// <param name="disposing">Flag, if disposing should take place.</param>
        protected virtual void Dispose(bool disposing) {
            if (m_isDisposed) {
                return;
            }
            if (disposing) {
                for (int i = m_commandFrame.Count - 1; i >= 0; i--) {
                    m_commandFrame[i]?.Dispose();
                }
                m_commandFrame.Clear();
            }
            m_isDisposed = true;
        }

        /// <summary>
        /// A command sequence identifier.
        /// </summary>
        public uint SequenceId { get; }

        /// <summary>
        /// Processing state.
        /// </summary>
        public BusTransactionState State {
            get => m_state;
            set {
                // Side effects only run on a real state change, so setting Complete twice notifies
                // handlers only once.
                if (m_state != value) {
                    m_state = value;
                    switch (m_state) {
                        case BusTransactionState.Idle:
                            m_startTimeInMicros = 0;
                            break;
                        case BusTransactionState.Active:
                            ScheduleProcess();
                            break;
                        case BusTransactionState.Complete: {
                            foreach (IDaliBusEventHandler h in m_eventHandlers) {
                                h.OnBusTransactionComplete(this);
                            }

                            // A value is posted only when the property exists and results are
                            // present.
                            if (Property != null) {
                                if (HasResults) {
                                    PostValue();
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        public AgentProcessingData this[int i] {
            get => m_commandFrame[i];
        }

        public int Count {
            get => m_commandFrame.Count;
        }

        /// <summary>
        /// Number of received responses.
        /// </summary>
        public int ResponseCount {
            get => QueryResults.Count;
        }

        /// <summary>
        /// True, if responses are available.
        /// </summary>
        public bool HasResults {
            get => QueryResults.Count > 0;
        }

        /// <summary>
        /// Property (=Address).
        /// </summary>
        public DataProperty Property { get; }

        /// <summary>
        /// Received response bytes.
        /// </summary>
        public List<byte> QueryResults { get; }

        /// <summary>
        /// First response byte.
        /// </summary>
        public byte ResponseByte {
            get {
                if (QueryResults.Count <= 0) {
                    return 0;
                }
                return QueryResults[0];
            }
        }

        /// <summary>
        /// Up to four response bytes as unsigned value.
        /// </summary>
        public uint ResponseUInt {
            get {
                uint value = 0u;
                int count = Math.Min(4, QueryResults.Count);
                bool lowFirst = ResultByteOrder == ByteOrder.LowByteFirst;
                for (int i = 0; i < count; i++) {
                    // Example with bytes 0x12, 0x34 and LowByteFirst: 0x12 | 0x34<<8 gives 0x3412;
                    // with HighByteFirst it gives 0x1234.
                    int index = lowFirst ? i : count - 1 - i;
                    value |= (uint)QueryResults[index] << (i * 8);
                }
                return value;
            }
        }

        /// <summary>
        /// Up to four response bytes as signed value.
        /// </summary>
        public int ResponseInt {
            get {
                int value = 0;
                int count = Math.Min(4, QueryResults.Count);
                bool lowFirst = ResultByteOrder == ByteOrder.LowByteFirst;
                for (int i = 0; i < count; i++) {
                    int index = lowFirst ? i : count - 1 - i;
                    // The byte is promoted to int, so a fourth byte of 0x80 or more makes the
                    // result negative.
                    value |= QueryResults[index] << (i * 8);
                }
                return value;
            }
        }

        /// <summary>
        /// Up to eight response bytes as unsigned value.
        /// </summary>
        public ulong ResponseULong {
            get {
                ulong value = 0ul;
                // Only the first eight bytes are used; further results are ignored.
                int count = Math.Min(8, QueryResults.Count);
                bool lowFirst = ResultByteOrder == ByteOrder.LowByteFirst;
                for (int i = 0; i < count; i++) {
                    int index = lowFirst ? i : count - 1 - i;
                    value |= (ulong)QueryResults[index] << (i * 8);
                }
                return value;
            }
        }

        /// <summary>
        /// Flag, if errors occured.
        /// </summary>
        public bool HasErrors { get; set; }

        /// <summary>
        /// Flag, if collisions occured.
        /// </summary>
        public bool HasCollisions { get; set; }

        /// <summary>
        /// Bus transaction identifier.
        /// </summary>
        public int TransactionId { get; }

        /// <summary>
        /// Starts to schedule.
        /// </summary>
        public void ScheduleProcess() {
            long c = 0;
            for (int i = 0; i < m_commandFrame.Count; i++) {
                AgentProcessingData a = m_commandFrame[i];
                if (a != null) {
                    // Each frame adds 80 ms if it expects a response and 40 ms otherwise; example:
                    // two queries and one command give 200 ms.
                    c += a.ExpectFrameResponse ? 80 : 40;
                }
            }

            // A transaction with no frames still gets a 40 ms start time.
            if (c <= 0L) {
                c = 40;
            }

            m_startTimeInMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, c);
        }

        /// <summary>
        /// Registers an event handler for completion.
        /// </summary>
        /// <param name="handler">Completion event handler.</param>
        public void RegisterEventHandler(IDaliBusEventHandler handler) {
            if (handler == null) {
                throw new ArgumentNullException(QBY.K(7538));
            }

            foreach (var d in m_eventHandlers) {
                if (d == handler) {
                    return;
                }
            }

            m_eventHandlers.Add(handler);
        }

        /// <summary>
        /// Unregisters an event handler for completion.
        /// </summary>
        /// <param name="handler">Completion event handler.</param>
        public void UnregisterEventHandler(IDaliBusEventHandler handler) {
            for (int i = m_eventHandlers.Count - 1; i >= 0; i--) {
                if (m_eventHandlers[i] == handler) {
                    m_eventHandlers.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the event handlers for completion.
        /// </summary>
        public void ClearEventHandler() {
            m_eventHandlers.Clear();
        }

        /// <summary>
        /// True, if no bus error occured.
        /// </summary>
        /// <returns>True, if no error occured.</returns>
        public bool IsBusOk() {
            // The bus counts as fine only when there are no errors and the first response byte is
            // 255.
            return !HasErrors && ResponseByte == 255;
        }

        /// <summary>
        /// Checks, whether transaction has errors.
        /// </summary>
        /// <returns>True, if local errors found.</returns>
        public bool HasLocalError() {
            return HasErrors;
        }

        /// <summary>
        /// Adds a command frame for transmission.
        /// </summary>
        /// <param name="command">Command frame of interest.</param>
        public void AddCommandFrame(AgentProcessingData command) {
            if (command == null) {
                throw new ArgumentException(QBY.K(8432));
            }

            // A zero placeholder is reserved for each response-expecting frame, so responses can
            // be written in place by index.
            if (command.ExpectFrameResponse) {
                QueryResults.Add(0);
            }

            m_commandFrame.Add(command);
        }

        /// <summary>
        /// Moves to the next command frame for transmission.
        /// </summary>
        /// <returns>Command frame.</returns>
        public AgentProcessingData GetNextCommandFrame() {
            if (m_commandFrame.Count == 0) {
                return null;
            }

            // The index is advanced even past the end, so later calls to GetCurrentCommandFrame
            // return null.
            m_readIndex++;
            if (m_readIndex >= m_commandFrame.Count) {
                return null;
            }
            return m_commandFrame[m_readIndex];
        }

        /// <summary>
        /// Gets the current command frame.
        /// </summary>
        /// <returns>Command frame.</returns>
        public AgentProcessingData GetCurrentCommandFrame() {
            if (m_commandFrame.Count == 0) {
                return null;
            }

            // Before the first GetNextCommandFrame the index is -1, so no current frame exists.
            if (m_readIndex < 0 || m_readIndex >= m_commandFrame.Count) {
                return null;
            }
            return m_commandFrame[m_readIndex];
        }

        /// <summary>
        /// Provides the current read index.
        /// </summary>
        /// <returns>Read index.</returns>
        public int GetReadIndex() {
            return m_readIndex;
        }

        /// <summary>
        /// Evaluates and posts the result.
        /// </summary>
        protected virtual void PostValue() {
            // The property is cleared before posting, so the result replaces any earlier value.
            Property?.Clear();
            // Any error or collision is posted as SignalError, while the response byte is still
            // passed on.
            var r = HasErrors || HasCollisions ? DataProperty.PostResponseState.SignalError : DataProperty.PostResponseState.ReadComplete;

            if (Property is DaliStatusProperty statusProperty) {
                statusProperty.PostResult(ResponseByte, r, false, default);
            } else if (Property is DaliSelectableProperty selectableProperty) {
                selectableProperty.PostResult(ResponseByte, r, false, default);
            } else if (Property is DaliSelectableStatusProperty statusProperty2) {
                statusProperty2.PostResult(ResponseByte, r, false, default);
            } else {
                (Property as DaliBankProperty)?.PostResult(ResponseInt, r, false, default);
            }
            if (r == DataProperty.PostResponseState.SignalError && HasCollisions && Property != null) {
                Property.HasCollisions = HasCollisions;
            }
        }

        /// <summary>
        /// Stores a response byte by its transmit index.
        /// </summary>
        internal bool SetResponseByTransmitIndex(byte data, int transmitIndex) {
            // An explicit map sends a transmit index to another result slot; a negative entry
            // discards the byte.
            if (transmitIndex < TransmitIndexMap.Count) {
                int i = TransmitIndexMap[transmitIndex];
                // Slots beyond the reserved placeholders are ignored and reported as false.
                if (i >= QueryResults.Count) {
                    return false;
                }
                if (i >= 0) {
                    QueryResults[i] = data;
                }
            } else {
                // Indices beyond the reserved placeholders are ignored and reported as false.
                if (transmitIndex >= QueryResults.Count) {
                    return false;
                }
                QueryResults[transmitIndex] = data;
            }
            return true;
        }

        /// <summary>
        /// Provides the transaction state.
        /// </summary>
        public enum BusTransactionState {
            // Transaction is not scheduled.
            Idle,
            // Transaction is scheduled and active.
            Active,
            // Transaction is completed.
            Complete
        }

        /// <summary>
        /// Byte order of multi byte results.
        /// </summary>
        public enum ByteOrder {
            LowByteFirst,
            HighByteFirst
        }
    }
}
