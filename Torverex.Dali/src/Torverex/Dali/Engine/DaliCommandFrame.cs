/*
 * Holds one DALI bus frame: up to three data bytes with a count of valid bits capped at 24, plus
 * bus line, signal direction, priority, send-twice flag, reflection state and two timestamps.
 * Static factories build frames for commands to send and for frames observed on the bus. Each
 * factory stamps the frame with the high-resolution microsecond clock and differs from the others
 * mainly in the millisecond timestamp and defaults. Line number, direction, send-twice and
 * reflection state stay settable after construction, while bit count, priority and timestamps are
 * fixed. The Data array itself is fixed, but its bytes can still be changed through Data.
 */
#region

using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

#endregion

namespace Torverex.Dali.Engine
{
    public class DaliCommandFrame : IDaliCommandFrame
    {
        private byte _lineNo;
        private SignalDirection _direction;

        /// <summary>
        /// Three bytes hold the largest frame that BitCount allows (24 bits).
        /// </summary>
        private readonly byte[] _data = new byte[3];

        /// <summary>
        /// Return the number of valid bits passed as a parameter in the constructor.
        /// </summary>
        private readonly byte _bitCount;

        private readonly long _timestampInMicros;
        private readonly uint _timestampInMs;

        private bool _sendTwice;

        private readonly CommandPriority _commandPriority;
        private BusReflectionState _reflectionState;
        #region Constructor

        public DaliCommandFrame(byte data0, byte data1, byte data2, byte bitCount, long timestampInMicros, bool sendTwice, CommandPriority commandPriority, BusReflectionState reflectionState, uint timestampInMs, byte lineNo, SignalDirection direction)
        {
            LineNo = lineNo;
            Direction = direction;
            // Writes through the Data property into the fixed three-byte array.
            Data[0] = data0;
            Data[1] = data1;
            Data[2] = data2;
            // Bit counts above 24 are capped, so passing 32 stores 24. Smaller counts are kept as
            // given, and all three data bytes are stored regardless of the count.
            _bitCount = Math.Min(bitCount, (byte)24);
            _timestampInMicros = timestampInMicros;

            _timestampInMs = timestampInMs;

            SendTwice = sendTwice;
            _commandPriority = commandPriority;

            ReflectionState = reflectionState;
        }

        #endregion

        #region Properties

        public byte LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }

        public SignalDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        /// <summary>
        /// Return the Data bytes.
        /// </summary>
        public byte[] Data
        { get { return _data; } }

        /// <summary>
        /// Return the number of valid bits passed as a parameter in the constructor.
        /// </summary>
        public byte BitCount
        { get { return _bitCount; } }

        /// <summary>
        /// MicroSeconds timestamp when the command began its process
        /// </summary>
        public long TimestampInMicros
        { get { return _timestampInMicros; } }

        /// <summary>
        /// Miliseconds timestamp when the command began its process
        /// </summary>
        public uint TimestampInMs
        { get { return _timestampInMs; } }

        public bool SendTwice
        {
            get { return _sendTwice; }
            set { _sendTwice = value; }
        }

        public CommandPriority CommandPriority
        {
            get { return _commandPriority; }
        }
        /// <summary>
        /// Return the source packet type.
        /// </summary>
        public BusReflectionState ReflectionState
        {
            get { return _reflectionState; }
            set { _reflectionState = value; }
        }
        #endregion
        #region Public methods


        /// <summary>
        /// Returns the system tick count in milliseconds, shifted by Int32.MaxValue
        /// so that it is read as an unsigned value.
        /// </summary>
        public static UInt32 GetTickCount()
        {
            // Environment.TickCount is an int that turns negative after about 24.9 days of uptime.
            // Adding Int32.MaxValue in a long shifts the value up before the cast, so a tick count
            // of 0 gives 2147483647 and -5 gives 2147483642.
            long numTicks = Environment.TickCount + Int32.MaxValue;
            return (UInt32)numTicks;
        }

        /// <summary>
        /// Builds a frame to be sent. It is stamped with the current microsecond clock, reflection
        /// state None and a millisecond timestamp of 0, and the line number defaults to 0xff.
        /// </summary>
        public static DaliCommandFrame CreateCommandFrame(byte data0,
                                                          byte data1,
                                                          byte data2,
                                                          byte bitCount,
                                                          bool sendTwice,
                                                          CommandPriority commandPriority, byte lineNo = 0xff, SignalDirection signalDirection = SignalDirection.None)
        {
            return new DaliCommandFrame(data0, data1, data2, bitCount,
                                        HighResolutionCounter.Microseconds,
                                        sendTwice,
                                        commandPriority, BusReflectionState.None, 0, lineNo, signalDirection);
        }
        /// <summary>
        /// Builds a frame seen on the bus, using the caller's millisecond timestamp. Such frames
        /// are not sent twice and get Priority5 and reflection state None.
        /// </summary>
        public static DaliCommandFrame CreateBusReflectionFrame(byte data0,
                                                                byte data1,
                                                                byte data2,
                                                                byte bitCount,
                                                                uint timestampInMs, byte lineNo = 0xff, SignalDirection signalDirection = SignalDirection.None)
        {
            return new DaliCommandFrame(data0, data1, data2, bitCount,
                                        HighResolutionCounter.Microseconds,
                                        false,
                                        CommandPriority.Priority5,
                                        BusReflectionState.None,
                                        timestampInMs, lineNo, signalDirection);
        }

        /// <summary>
        /// Single-byte variant: the second and third data bytes are zero and the bit count is 8.
        /// The millisecond timestamp comes from GetTickCount rather than from the caller.
        /// </summary>
        public static DaliCommandFrame CreateBusReflectionFrame8Bit(byte data0, byte lineNo = 0xff, SignalDirection signalDirection = SignalDirection.None)
        {
            return new DaliCommandFrame(data0,
                                        0,
                                        0,
                                        8,
                                        HighResolutionCounter.Microseconds,
                                        false,
                                        CommandPriority.Priority5,
                                        BusReflectionState.None,
                                       GetTickCount(),
                                       lineNo, signalDirection);
        }

        #endregion



    }
}
