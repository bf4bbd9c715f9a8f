/*
 * Models one queued batch of DALI commands sent as a unit, with a cursor, per-command result
 * bytes, a deadline and completion callbacks. AddCommand appends a GG and reserves a zero result
 * byte for each command whose get_P() is true. The sender steps through the batch with NextCommand
 * and CurrentCommand and stores replies with SetResult. Setting State drives everything else:
 * Pending computes a deadline, Idle clears it, and Completed notifies listeners and then pushes
 * the collected bytes to the owning device through OnCompleted. Disposing the transaction disposes
 * every command it holds.
 */
using Torverex.Base.Utils;
using System;
using System.Collections.Generic;

namespace A
{
    internal class DaliTransaction : IDisposable
    {
        /// <summary>
        /// Commands in send order; the transaction owns them and disposes them in Dispose.
        /// </summary>
        private readonly List<GG> commands;

        /// <summary>
        /// Completion listeners, kept free of duplicates by AddListener using ==.
        /// </summary>
        private readonly List<MCP> listeners;

        /// <summary>
        /// When filled, SetResult remaps an incoming index through this list; a negative entry
        /// discards that reply.
        /// </summary>
        public readonly List<int> ResultIndexMap = new List<int>();

        /// <summary>
        /// Starts at -1 so that the first NextCommand call returns element 0.
        /// </summary>
        private int currentIndex;

        private DaliTransaction.TransactionState state;

        /// <summary>
        /// Absolute deadline on the high-resolution microsecond counter; 0 while Idle.
        /// </summary>
        private long timeoutMicros;

        public UAP Context;

        private bool disposed;

        private readonly uint sequenceId;

        private readonly DH device;
        
        /// <summary>
        /// One byte per command whose get_P() is true, in the order they were added, each starting
        /// at 0.
        /// </summary>
        private readonly List<byte> queryResults;

        private bool hasErrors;

        private bool hasCollisions;

        private readonly int transactionId;

        internal DaliTransaction(DH device, int transactionId, UAP context = null)
        {
            // The field already defaults to Idle, so this assignment runs no setter side effects;
            // the timeout is zeroed explicitly below.
            this.State = DaliTransaction.TransactionState.Idle;
            this.listeners = new List<MCP>();
            this.timeoutMicros = 0L;
            this.device = device;
            this.transactionId = transactionId;
            this.queryResults = new List<byte>();
            this.commands = new List<GG>();
            this.currentIndex = -1;
            this.sequenceId = TBP.P();
            this.HasCollisions = false;
            this.Context = context;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
        
        /// <summary>
        /// Runs once: commands are disposed in reverse order and the list is cleared only when
        /// disposing is true, and a later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    for (int i = this.commands.Count - 1; i >= 0; i--)
                    {
                        GG command = this.commands[i];
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                    this.commands.Clear();
                }
                this.disposed = true;
            }
        }

        public uint SequenceId
        {
            get
            {
                return this.sequenceId;
            }
        }

        public DaliTransaction.TransactionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                // Side effects run only on an actual change, so setting Pending twice does not
                // recompute the deadline.
                if (this.state != value)
                {
                    this.state = value;
                    switch (this.state)
                    {
                    case DaliTransaction.TransactionState.Idle:
                        this.timeoutMicros = 0L;
                        return;
                    case DaliTransaction.TransactionState.Pending:
                        this.CalculateTimeout();
                        return;
                    case DaliTransaction.TransactionState.Completed:
                        // Listeners must not add or remove listeners inside O, because changing a
                        // List during foreach throws InvalidOperationException.
                        foreach (MCP listener in this.listeners)
                        {
                            listener.O(this);
                        }
                        // Transactions with no querying command, or with no device, complete
                        // without pushing any value.
                        if (this.Property != null && this.HasResults)
                        {
                            this.OnCompleted();
                        }
                        break;
                    default:
                        return;
                    }
                }
            }
        }

        public GG this[int index]
        {
            get
            {
                return this.commands[index];
            }
        }
       
        public int Count
        {
            get
            {
                return this.commands.Count;
            }
        }

        public int ResultCount
        {
            get
            {
                return this.QueryResults.Count;
            }
        }

        public bool HasResults
        {
            get
            {
                return this.QueryResults.Count > 0;
            }
        }

        public DH Property
        {
            get
            {
                return this.device;
            }
        }

        public List<byte> QueryResults
        {
            get
            {
                return this.queryResults;
            }
        }

        public byte FirstResult
        {
            get
            {
                // An empty result list reads as 0.
                if (this.QueryResults.Count <= 0)
                {
                    return 0;
                }
                return this.QueryResults[0];
            }
        }

        public uint ResultAsUInt32
        {
            get
            {
                // Reinterprets the bits without a range check; for example, -1 becomes 4294967295.
                return unchecked((uint)this.ResultAsInt32);
            }
        }

        public int ResultAsInt32
        {
            get
            {
                int value = 0;
                // Combines up to four bytes little-endian and ignores the rest; for example,
                // [0x34, 0x12] gives 0x1234 = 4660.
                for (int i = 0; i < 4 && i < this.QueryResults.Count; i++)
                {
                    value |= this.QueryResults[i] << (8 * i);
                }
                return value;
            }
        }

        public bool HasErrors
        {
            get
            {
                return this.hasErrors;
            }
            set
            {
                this.hasErrors = value;
            }
        }

        public bool HasCollisions
        {
            get
            {
                return this.hasCollisions;
            }
            set
            {
                this.hasCollisions = value;
            }
        }

        public int TransactionId
        {
            get
            {
                return this.transactionId;
            }
        }

        /// <summary>
        /// Allows 80 ms per querying command and 40 ms per other command, with a minimum of 40 ms;
        /// two querying commands and one other give 200 ms past the current counter value.
        /// </summary>
        public void CalculateTimeout()
        {
            long timeoutMs = 0L;
            for (int i = 0; i < this.commands.Count; i++)
            {
                GG command = this.commands[i];
                if (command != null)
                {
                    timeoutMs += (command.get_P() ? 80 : 40);
                }
            }
            if (timeoutMs <= 0L)
            {
                timeoutMs = 40L;
            }
            this.timeoutMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, timeoutMs);
        }

        /// <summary>
        /// A null argument throws ArgumentNullException, and adding a listener that is already
        /// registered is ignored.
        /// </summary>
        public void AddListener(MCP listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(CRP.P(6394));
            }
            foreach (MCP existing in this.listeners)
            {
                if (existing == listener)
                {
                    return;
                }
            }
            this.listeners.Add(listener);
        }

        /// <summary>
        /// Removes only the last matching entry; an unknown listener is ignored.
        /// </summary>
        public void RemoveListener(MCP listener)
        {
            for (int i = this.listeners.Count - 1; i >= 0; i--)
            {
                if (this.listeners[i] == listener)
                {
                    this.listeners.RemoveAt(i);
                    return;
                }
            }
        }
        
        public void ClearListeners()
        {
            this.listeners.Clear();
        }

        /// <summary>
        /// True only when there are no errors and the first byte is 255; an empty result list reads
        /// as 0, so this returns false.
        /// </summary>
        public bool IsYes()
        {
            return !this.HasErrors && this.FirstResult == 255;
        }

        public bool HasFailed()
        {
            return this.HasErrors;
        }

        /// <summary>
        /// A null argument throws ArgumentException, and the result slot is reserved so that
        /// QueryResults stays aligned with the querying commands.
        /// </summary>
        public void AddCommand(GG command)
        {
            if (command == null)
            {
                throw new ArgumentException(CRP.P(6990));
            }
            if (command.get_P())
            {
                this.QueryResults.Add(0);
            }
            this.commands.Add(command);
        }

        /// <summary>
        /// Each call advances the cursor, including past the end, where it keeps returning null; an
        /// empty list leaves the cursor unchanged.
        /// </summary>
        public GG NextCommand()
        {
            if (this.commands.Count == 0)
            {
                return null;
            }
            this.currentIndex++;
            if (this.currentIndex >= this.commands.Count)
            {
                return null;
            }
            return this.commands[this.currentIndex];
        }

        /// <summary>
        /// Returns null before the first NextCommand call and after the cursor has run past the
        /// end.
        /// </summary>
        public GG CurrentCommand()
        {
            if (this.commands.Count == 0)
            {
                return null;
            }
            if (this.currentIndex < 0 || this.currentIndex >= this.commands.Count)
            {
                return null;
            }
            return this.commands[this.currentIndex];
        }
        
        public int GetCurrentIndex()
        {
            return this.currentIndex;
        }
        
        /// <summary>
        /// Calls D on the device, then hands the value to the first matching device type: CG
        /// receives the byte, ZCP the uint, UCP the uint widened to ulong, and SWP the signed int.
        /// </summary>
        protected virtual void OnCompleted()
        {
            if (this.Property != null)
            {
                this.Property.D();
            }
            // Errors or collisions select YH.V; otherwise the member just below V is used.
            DH.YH result = (this.HasErrors || this.HasCollisions) ? DH.YH.V : DH.YH.V - 1;
            CG byteDevice = this.Property as CG;
            if (byteDevice != null)
            {
                byteDevice.L(this.FirstResult, result, false);
            }
            else
            {
                ZCP wordDevice = this.Property as ZCP;
                if (wordDevice != null)
                {
                    wordDevice.L(this.ResultAsUInt32, result, false);
                }
                else
                {
                    UCP longDevice = this.Property as UCP;
                    if (longDevice != null)
                    {
                        longDevice.L((ulong)this.ResultAsUInt32, result, false);
                    }
                    else
                    {
                        SWP signedDevice = this.Property as SWP;
                        if (signedDevice != null)
                        {
                            signedDevice.L(this.ResultAsInt32, result, false);
                        }
                    }
                }
            }
            // A collision always selects V here, so this reduces to flagging the device whenever
            // collisions occurred.
            if (result == DH.YH.V && this.HasCollisions && this.Property != null)
            {
                this.Property.set_L(this.HasCollisions);
            }
        }
        
        /// <summary>
        /// Indices at or beyond QueryResults.Count return false. With the map [2, -1], index 0
        /// writes slot 2, while index 1 is dropped but still returns true.
        /// </summary>
        internal bool SetResult(byte value, int index)
        {
            if (index >= this.QueryResults.Count)
            {
                return false;
            }
            if (index < this.ResultIndexMap.Count)
            {
                int mappedIndex = this.ResultIndexMap[index];
                if (mappedIndex >= 0)
                {
                    this.QueryResults[mappedIndex] = value;
                }
            }
            else
            {
                this.QueryResults[index] = value;
            }
            return true;
        }

        /// <summary>
        /// Idle is the default value 0, which the constructor relies on.
        /// </summary>
        public enum TransactionState
        {
            Idle,
            Pending,
            Completed
        }
    }
}
