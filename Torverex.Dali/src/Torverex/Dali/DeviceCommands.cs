/*
 * Defines command classes numbered 201 to 209 and a transaction that runs a batch of such commands
 * against one device. Each command class fills the same three inherited fields from an address and
 * a data byte. The command classes differ only in the flags and priority they pass to the base
 * constructor. A caller builds a DaliTransaction, adds commands with AddCommand (each flagged
 * command reserves a zero result byte), registers listeners, then sets State to Sending to arm a
 * deadline. It walks the batch with NextCommand, writes reply bytes with SetResult, and sets State
 * to Completed. Completion notifies the listeners first and then, if there are results, passes the
 * combined value and a status to the target.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali
{
    /// <summary>
    /// Commands 201 to 205 share base arguments: FS.M, a false flag and priority 5. Each stores the
    /// command number in M, P from E(addressType, address, true) and E from M(data).
    /// </summary>
    internal sealed class DeviceCommand201 : RS
    {
        public DeviceCommand201(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.M, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)5, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 201;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand202 : RS
    {
        public DeviceCommand202(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.M, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)5, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 202;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand203 : RS
    {
        public DeviceCommand203(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.M, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)5, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 203;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand204 : RS
    {
        public DeviceCommand204(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.M, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)5, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 204;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand205 : RS
    {
        public DeviceCommand205(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.M, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)5, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 205;
            E = this.M(data);
        }
    }

    /// <summary>
    /// Commands 206 and 207 differ from 201 to 205 in passing FS.E and priority 2 to the base.
    /// </summary>
    internal sealed class DeviceCommand206 : RS
    {
        public DeviceCommand206(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.E, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)2, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 206;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand207 : RS
    {
        public DeviceCommand207(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.E, false,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)2, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 207;
            E = this.M(data);
        }
    }

    /// <summary>
    /// Commands 208 and 209 match 206 and 207 except that the third base argument is true.
    /// </summary>
    internal sealed class DeviceCommand208 : RS
    {
        public DeviceCommand208(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.E, true,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)2, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 208;
            E = this.M(data);
        }
    }

    internal sealed class DeviceCommand209 : RS
    {
        public DeviceCommand209(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte data)
            : base((Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType)2, FS.E, true,
                   (Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority)2, 0, 24)
        {
            P = this.E(addressType, address, true);
            M = 209;
            E = this.M(data);
        }
    }

    /// <summary>
    /// Holds an ordered batch of commands and the reply bytes for its flagged ones. Settling State
    /// to Completed is what sends results out.
    /// </summary>
    internal class DaliTransaction : IDisposable
    {
        private readonly List<RS> commands;
        private readonly List<IUM> listeners;
        /// <summary>
        /// Starts at -1 so that the first NextCommand call returns the command at index 0.
        /// </summary>
        private int currentIndex;
        private TransactionState state;
        /// <summary>
        /// An absolute deadline on the HighResolutionCounter microsecond clock, set by
        /// StartTimeout; 0 means no deadline is armed.
        /// </summary>
        private long timeoutMicros;
        public OKM Context;
        private bool disposed;

        private readonly uint sequenceId;
        /// <summary>
        /// Optional redirection from a reply position to a slot in QueryResults, applied by
        /// SetResult. It is empty unless a caller fills it.
        /// </summary>
        public readonly List<int> ResultIndexMap = new List<int>();

        private readonly BC target;
        private readonly List<byte> queryResults;
        private bool hasErrors;
        private bool hasCollisions;
        private readonly int transactionId;

        internal DaliTransaction(BC device, int id, OKM context = null)
        {
            // The state field already defaults to Idle, so this assignment finds no change and
            // runs no switch branch. That is why timeoutMicros is cleared explicitly on the next
            // lines.
            State = TransactionState.Idle;
            listeners = new List<IUM>();
            timeoutMicros = 0L;
            target = device;
            transactionId = id;
            queryResults = new List<byte>();
            commands = new List<RS>();
            currentIndex = -1;
            // The sequence id is taken once at construction and never changes.
            sequenceId = TEM.E();
            HasCollisions = false;
            Context = context;
        }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Runs at most once. Commands are disposed from last to first and the list is then
        /// cleared, so indexing or NextCommand after disposal finds no commands.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    for (int i = commands.Count - 1; i >= 0; i--)
                    {
                        commands[i]?.Dispose();
                    }
                    commands.Clear();
                }
                disposed = true;
            }
        }

        public uint SequenceId => sequenceId;

        // State
        public TransactionState State
        {
            get => state;
            // Side effects run only on an actual change, so setting Sending twice does not move
            // the deadline. Leaving Completed and re-entering it notifies the listeners again.
            set
            {
                if (state != value)
                {
                    state = value;
                    switch (state)
                    {
                        case TransactionState.Idle:
                            timeoutMicros = 0L;
                            break;
                        case TransactionState.Sending:
                            StartTimeout();
                            break;
                        case TransactionState.Completed:
                        {
                            // Listeners are notified before OnCompleted runs, so they see the
                            // results before the target is updated.
                            foreach (IUM listener in listeners)
                                listener.F(this);

                            // A transaction with no flagged commands has no result bytes and never
                            // calls OnCompleted, though its listeners are still notified.
                            if (Property != null && HasResults)
                                OnCompleted();
                            break;
                        }
                    }
                }
            }
        }

        public RS this[int index] => commands[index];
        public int CommandCount => commands.Count;
        public int ResultCount => QueryResults.Count;
        public bool HasResults => QueryResults.Count > 0;

        // Properties
        public BC Property => target;
        public List<byte> QueryResults => queryResults;

        public byte FirstResult => (QueryResults.Count > 0) ? QueryResults[0] : (byte)0;
        /// <summary>
        /// Packs up to four result bytes little-endian, with missing bytes read as 0. For example,
        /// results [0x01, 0x02] give 0x0201, which is 513.
        /// </summary>
        public uint ResultAsUInt32 => (uint)((
              (0 << 0)
             | ((QueryResults.Count > 0) ? QueryResults[0] : 0) << 0
             | ((QueryResults.Count > 1) ? QueryResults[1] : 0) << 8
             | ((QueryResults.Count > 2) ? QueryResults[2] : 0) << 16
             | ((QueryResults.Count > 3) ? QueryResults[3] : 0) << 24));

        /// <summary>
        /// Same packing as ResultAsUInt32. A fourth byte of 0x80 or more sets the sign bit, so [0,
        /// 0, 0, 0x80] gives int.MinValue.
        /// </summary>
        public int ResultAsInt32 => (
              (0 << 0)
             | ((QueryResults.Count > 0) ? QueryResults[0] : 0) << 0
             | ((QueryResults.Count > 1) ? QueryResults[1] : 0) << 8
             | ((QueryResults.Count > 2) ? QueryResults[2] : 0) << 16
             | ((QueryResults.Count > 3) ? QueryResults[3] : 0) << 24);

        public bool HasErrors { get => hasErrors; set => hasErrors = value; }
        public bool HasCollisions { get => hasCollisions; set => hasCollisions = value; }
        public int TransactionId => transactionId;

        public void StartTimeout()
        {
            // The total is in milliseconds. Each flagged command adds 80 and each other command
            // adds 40, so one of each gives 120 ms. An empty batch falls back to 40 ms.
            long timeoutMs = 0L;
            for (int i = 0; i < commands.Count; i++)
            {
                RS command = commands[i];
                if (command != null)
                    timeoutMs += command.get_E() ? 80 : 40;
            }
            if (timeoutMs <= 0L) timeoutMs = 40L;
            timeoutMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, timeoutMs);
        }

        public void AddListener(IUM listener)
        {
            if (listener == null) throw new ArgumentNullException(UGM.E(6394));
            // Compares by reference, so adding the same listener twice is ignored. Two distinct
            // but equal objects are both kept.
            foreach (IUM existing in listeners)
                if (ReferenceEquals(existing, listener)) return;
            listeners.Add(listener);
        }

        public void RemoveListener(IUM listener)
        {
            // Removes only the last matching entry. Removing a listener that is not registered
            // does nothing.
            for (int i = listeners.Count - 1; i >= 0; i--)
                if (ReferenceEquals(listeners[i], listener)) { listeners.RemoveAt(i); return; }
        }

        public void ClearListeners() => listeners.Clear();

        /// <summary>
        /// With no result bytes FirstResult reads 0, so this is false whenever the batch had no
        /// flagged command.
        /// </summary>
        public bool IsYes() => !HasErrors && FirstResult == 255;
        public bool HasFailed() => HasErrors;

        public void AddCommand(RS command)
        {
            if (command == null) throw new ArgumentException(UGM.E(6990));
            // Reserves one zero-filled result slot per flagged command, in the order commands are
            // added. SetResult can only write within these slots.
            if (command.get_E())
                QueryResults.Add((byte)0);
            commands.Add(command);
        }

        public RS NextCommand()
        {
            if (commands.Count == 0) return null;
            // The index keeps advancing past the end on repeated calls, and each of those calls
            // returns null. GetCurrentIndex then reports a value at or beyond CommandCount.
            currentIndex++;
            return (currentIndex >= commands.Count) ? (RS)null : commands[currentIndex];
        }

        public RS CurrentCommand()
        {
            if (commands.Count == 0) return null;
            // Returns null before the first NextCommand call and after the batch is exhausted.
            return (currentIndex < 0 || currentIndex >= commands.Count) ? (RS)null : commands[currentIndex];
        }

        public int GetCurrentIndex() => currentIndex;

        protected virtual void OnCompleted()
        {
            Property?.L();

            // The status is NC 4 when the transaction saw errors or collisions, and NC 3
            // otherwise.
            BC.NC result = (HasErrors || HasCollisions) ? (BC.NC)4 : (BC.NC)3;

            // The first matching runtime type wins. GS receives only the first byte, FUM and OUM
            // receive the unsigned packed value (widened to ulong for OUM, with the upper 32 bits
            // zero), and PJM receives the signed packed value.
            if (Property is GS gs)
                gs.H(FirstResult, result, false);
            else if (Property is FUM fum)
                fum.H(ResultAsUInt32, result, false);
            else if (Property is OUM oum)
                oum.H((ulong)ResultAsUInt32, result, false);
            else if (Property is PJM pjm)
                pjm.H(ResultAsInt32, result, false);

            if (result == BC.NC.U && HasCollisions && Property != null)
                Property.set_H(HasCollisions);
        }

        internal bool SetResult(byte value, int index)
        {
            // Rejects positions beyond the reserved result slots and returns false, leaving
            // QueryResults unchanged.
            if (index >= QueryResults.Count) return false;
            if (index < ResultIndexMap.Count)
            {
                int mapped = ResultIndexMap[index];
                // A negative mapping drops the byte but still reports success. Positions past the
                // end of the map are written unmapped to the same index.
                if (mapped >= 0) QueryResults[mapped] = value;
            }
            else QueryResults[index] = value;
            return true;
        }

        public enum TransactionState { Idle, Sending, Completed }
    }
}
