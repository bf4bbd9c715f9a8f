/*
 * Event data for one property of one DALI device, naming the line engine, line, device and short
 * address. It carries the raw value together with a tag for that value's type. One constructor
 * takes the tag directly; the other works it out from the runtime type of the value.
 */
using System;

namespace Torverex.Dali
{
    public class DaliDevicePropertyEventArgs : EventArgs
    {
        public enum PropertyEventType
        {
            /// <summary>
            /// Only the names are shown here; the meaning of each stage comes from whoever raises
            /// the event.
            /// </summary>
            ValueInitialized,
            ValueModified,
            ValueConfirmed,
            ValueError
        }

        public enum PropertyValueType
        {
            Undefined,
            Byte,
            Int,
            UInt,
            ULong,
            Double,
            String
        }

        public readonly PropertyEventType EventType;

        public readonly Guid DeviceId;

        public readonly DaliProtocolType ProtocolType;

        public readonly byte ShortAddress;

        public readonly string PropertyId;

        public readonly object Value;

        public readonly PropertyValueType ValueType;

        public readonly bool EnableExternalChangeEvent;

        /// <summary>
        /// Unlike the readonly fields above, these two public fields can be reassigned after
        /// construction.
        /// </summary>
        public Guid LineEngineId;
        public byte LineNo;

        /// <summary>
        /// Chains to the full constructor with Undefined first and then overwrites ValueType.
        /// Readonly fields may still be assigned in a constructor body. Each check matches one
        /// exact boxed type, so a boxed short or long does not count as Int. A null value or any
        /// unlisted type, such as float, leaves the tag at Undefined.
        /// </summary>
        public DaliDevicePropertyEventArgs(PropertyEventType eventType, Guid lineEngineId, byte lineNo, Guid deviceId, DaliProtocolType protocolType, byte shortAddress, string propertyId, object value, bool enableExternalChangeEvent)
            : this(eventType, lineEngineId, lineNo, deviceId, protocolType, shortAddress, propertyId, PropertyValueType.Undefined, value, enableExternalChangeEvent)
        {
            if (value is byte)
            {
                ValueType = PropertyValueType.Byte;
                return;
            }

            if (value is int)
            {
                ValueType = PropertyValueType.Int;
                return;
            }

            if (value is uint)
            {
                ValueType = PropertyValueType.UInt;
                return;
            }
            
            if (value is ulong)
            {
                ValueType = PropertyValueType.ULong;
                return;
            }

            if (value is double)
            {
                ValueType = PropertyValueType.Double;
                return;
            }

            if (value is string)
            {
                ValueType = PropertyValueType.String;
            }
        }

        /// <summary>
        /// Stores the caller's valueType without checking it against the actual type of value.
        /// </summary>
        public DaliDevicePropertyEventArgs(PropertyEventType eventType, Guid lineEngineId, byte lineNo, Guid deviceId, DaliProtocolType protocolType, byte shortAddress, string propertyId, PropertyValueType valueType, object value, bool enableExternalChangeEvent)
        {
            EventType = eventType;
            LineEngineId = lineEngineId;
            LineNo = lineNo;
            DeviceId = deviceId;
            ProtocolType = protocolType;
            PropertyId = propertyId;
            ShortAddress = shortAddress;
            ValueType = valueType;
            Value = value;
            EnableExternalChangeEvent = enableExternalChangeEvent;
        }
    }
}
