/*
 * Carries one DALI device property event (initialized, modified, confirmed or error), together
 * with the line, the device and address, the property ids and a boxed value. There are two
 * constructors. One takes an explicit value type. The other first delegates all field assignment
 * to it with Undefined, then infers the type from the value's runtime type.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public class DaliDevicePropertyEventArgs : EventArgs
    {
        public enum PropertyEventType
        {
            ValueInitialized,
            ValueModified,
            ValueConfirmed,
            ValueError
        }

        /// <summary>
        /// Tag for the boxed Value. The inferring constructor leaves it Undefined for null or for
        /// any type not listed here, such as long, float or bool.
        /// </summary>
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
        public Guid LineEngineId;
        public byte LineNo;
        public readonly Guid DeviceId;
        public readonly Interfaces.Dali.DaliProtocolType ProtocolType;
        public readonly byte ShortAddress;
        public readonly byte InstanceNo;
        public readonly string PropertyId;
        public readonly string BasePropertyId;
        /// <summary>
        /// Readers should switch on ValueType before unboxing, because unboxing to the wrong exact
        /// type throws InvalidCastException.
        /// </summary>
        public readonly object Value;
        public readonly PropertyValueType ValueType;
        public readonly bool EnableExternalChangeEvent;

        public DaliDevicePropertyEventArgs(PropertyEventType eventType, Guid lineEngineId, byte lineNo, Guid deviceId,
            Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, byte instanceNo, string propertyId,
            string basePropertyId, object value, bool enableExternalChangeEvent)
            : this(eventType, lineEngineId, lineNo, deviceId, protocolType, shortAddress, instanceNo, propertyId, basePropertyId,
                PropertyValueType.Undefined, value, enableExternalChangeEvent)
        {
            // Every field is already set by the chained constructor, so these checks only
            // overwrite ValueType. Matching is by exact boxed type: (byte)5 gives Byte, 5 gives
            // Int, while 5L matches nothing and stays Undefined.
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

        public DaliDevicePropertyEventArgs(PropertyEventType eventType, Guid lineEngineId, byte lineNo, Guid deviceId,
            Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, byte instanceNo, string propertyId,
            string basePropertyId, PropertyValueType valueType, object value, bool enableExternalChangeEvent)
        {
            EventType = eventType;
            LineEngineId = lineEngineId;
            LineNo = lineNo;
            DeviceId = deviceId;
            ProtocolType = protocolType;
            PropertyId = propertyId;
            BasePropertyId = basePropertyId;
            ShortAddress = shortAddress;
            InstanceNo = instanceNo;
            ValueType = valueType;
            Value = value;
            EnableExternalChangeEvent = enableExternalChangeEvent;
        }
    }
}
