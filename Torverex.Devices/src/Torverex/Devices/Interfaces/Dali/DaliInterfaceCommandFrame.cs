using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// One bus frame in either direction; Direction decides which of priority, send-twice or
    /// timestamps and reflection state are meaningful.
    /// </summary>
    public class DaliInterfaceCommandFrame : IDaliCommandFrame
    {
        /// <summary>
        /// The index of the DALI line.
        /// </summary>
        private byte _lineNo;
        public byte LineNo {
            get {
                return _lineNo;
            }
            set {
                _lineNo = value;
            }
        }

        /// <summary>
        /// The source of the frame, from the system to the controller or vice-versa.
        /// </summary>
        private SignalDirection _direction;
        public SignalDirection Direction {
            get {
                return _direction;
            }
            set {
                _direction = value;
            }
        }

        /// <summary>
        /// The state of the bus at the time the frame is received by the sending node.
        /// </summary>
        private BusReflectionState _reflectionState;
        public BusReflectionState ReflectionState {
            get {
                return _reflectionState;
            }
            set {
                _reflectionState = value;
            }
        }

        /// <summary>
        /// An array of data bytes representing the data packet.
        /// </summary>
        private readonly byte[] _data = new byte[3];
        /// <summary>
        /// Always three bytes, returned by reference, so callers can change the frame's contents.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// The number of bits of data allocated in the Data array.
        /// </summary>
        private readonly byte _bitCount;
        public byte BitCount
        {
            get { return _bitCount; }
        }

        /// <summary>
        /// The frame time of arrival, expressed in micro-seconds.
        /// </summary>
        private readonly long _timestampInMicros;
        public long TimestampInMicros
        {
            get { return _timestampInMicros; }
        }

        /// <summary>
        /// The frame time of arrival, expressed in milli-seconds.
        /// </summary>
        private readonly uint _timestampInMs;
        public uint TimestampInMs
        {
            get { return _timestampInMs; }
        }

        /// <summary>
        /// The indicator flag specifying whether this frame should be transmitted twice.
        /// </summary>
        private bool _sendTwice;
        public bool SendTwice {
            get {
                return _sendTwice;
            }
            set {
                _sendTwice = value;
            }
        }

        /// <summary>
        /// The priority of the frame.
        /// </summary>
        private readonly CommandPriority _commandPriority;
        public CommandPriority CommandPriority {
            get {
                return _commandPriority;
            }
        }

        /// <summary>
        /// Raw bytes are cast to the priority and reflection enums without checking that the value
        /// is defined.
        /// </summary>
        public DaliInterfaceCommandFrame(SignalDirection direction, byte lineNo, byte data0, byte data1, byte data2,
            byte bitCount, long timestampInMicros, uint timestampInMs, bool sendTwice, byte commandPriority, byte reflectionState)
        {
            LineNo = lineNo;
            Direction = direction;
            Data[0] = data0;
            Data[1] = data1;
            Data[2] = data2;
            // The bit count is capped at 24 because Data holds only three bytes; for example 32
            // becomes 24.
            _bitCount = ((bitCount <= 24) ? bitCount : (byte)24);
            _timestampInMicros = timestampInMicros;
            _timestampInMs = timestampInMs;
            SendTwice = sendTwice;
            _commandPriority = (CommandPriority) commandPriority;
            ReflectionState = (BusReflectionState) reflectionState;
        }

        /// <summary>
        /// Outgoing frames have no arrival time, so both timestamps and the reflection state are
        /// zero.
        /// </summary>
        public static DaliInterfaceCommandFrame CreateToControllerFrame(byte lineNo, byte data0, byte data1, byte data2, byte bitCount, bool sendTwice, byte commandPriority)
        {
            return new DaliInterfaceCommandFrame(SignalDirection.ToController, lineNo, data0, data1, data2, bitCount, 0, 0, sendTwice, commandPriority, 0);
        }

        public static DaliInterfaceCommandFrame CreateToEngineFrame(byte lineNo, byte data0, byte data1, byte data2, byte bitCount, long timestampInMicros, uint timestampInMs, byte reflectionState)
        {
            // Incoming frames are never sent twice and take priority 0.
            return new DaliInterfaceCommandFrame(SignalDirection.ToEngine, lineNo, data0, data1, data2, bitCount, timestampInMicros, timestampInMs, false, 0, reflectionState);
        }
    }
}
