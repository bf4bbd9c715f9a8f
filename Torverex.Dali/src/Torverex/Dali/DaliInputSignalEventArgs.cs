/*
 * Event data for a signal from a DALI input device, such as a button, motion detector or light
 * sensor. It carries a raw integer value with the minimum and maximum the sender supplied. For
 * buttons, PushValue turns the raw value into a push type through IntToPushValueType. Every other
 * property simply stores what the constructor or a setter puts in.
 */
using System;

namespace Torverex.Dali
{
    public class DaliInputSignalEventArgs
    {

        public enum InputSignalType : byte
        {
            None = 0,
            Button = 1,
            MotionDetector = 2,
            LightSensor = 3
        }

        /// <summary>
        /// These enum numbers are not the raw codes found in Value. IntToPushValueType maps between
        /// the two.
        /// </summary>
        public enum PushValueType : byte
        {
            None = 0,
            ShortPush = 1,
            LongPushStart = 2,
            LongPushStop = 3,
            DoublePress = 4,
            SwitchOff = 5,
            SwitchOn = 6
        }

        public enum MotionValueType : byte
        {
            None = 0,
            Motion = 1
        }

        public DaliInputSignalEventArgs(
            InputSignalType signalType, 
            Guid lineEngineId, 
            Guid deviceId,
            byte lineNo, 
            DaliProtocolType protocolType, 
            byte shortAddress, 
            int value, 
            int valueMin, 
            int valueMax)
        {
            SignalType = signalType;
            LineEngineId = lineEngineId;
            DeviceId = deviceId;
            LineNo = lineNo;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            // Value is not clamped to ValueMin or ValueMax anywhere in this class.
            Value = value;
            ValueMin = valueMin;
            ValueMax = valueMax;
        }

        private InputSignalType _signalType;

        public InputSignalType SignalType
        {
            get { return _signalType; }
            set { _signalType = value; }
        }


        private Guid _lineEngineId;

        public Guid LineEngineId
        {
            get { return _lineEngineId; }
            set { _lineEngineId = value; }
        }

        private Guid _deviceId;

        public Guid DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        private DaliProtocolType _protocolType;

        public DaliProtocolType ProtocolType
        {
            get { return _protocolType; }
            set { _protocolType = value; }
        }

        private byte _shortAddress;

        public byte ShortAddress
        {
            get { return _shortAddress; }
            set { _shortAddress = value; }
        }

        private byte _lineNo;

        public byte LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }
        
        private int _value;

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private int _valueMin;

        public int ValueMin
        {
            get { return _valueMin; }
            set { _valueMin = value; }
        }

        private int _valueMax;

        public int ValueMax
        {
            get { return _valueMax; }
            set { _valueMax = value; }
        }


        /// <summary>
        /// Returns None for every signal type except Button, whatever Value holds.
        /// </summary>
        public PushValueType PushValue
        {
            get { return SignalType == InputSignalType.Button ? IntToPushValueType(Value) : PushValueType.None; }
        }

        /// <summary>
        /// Maps raw codes 1, 4, 7, 8, 9 and 10 to push types. Any other code, including 0 and
        /// negatives, gives None. For example, a raw 7 yields LongPushStop, whose own enum number
        /// is 3. Codes 2, 3, 5 and 6 also fall through to None, even though they equal enum
        /// numbers.
        /// </summary>
        public static PushValueType IntToPushValueType(int value)
        {
            var result = PushValueType.None;

            switch (value)
            {
                case 1:
                    result = PushValueType.ShortPush;
                    break;
                case 4:
                    result = PushValueType.LongPushStart;
                    break;
                case 7:
                    result = PushValueType.LongPushStop;
                    break;
                case 8:
                    result = PushValueType.DoublePress;
                    break;
                case 9:
                    result = PushValueType.SwitchOff;
                    break;
                case 10:
                    result = PushValueType.SwitchOn;
                    break;
            }

            return result;
        }
    }
}
