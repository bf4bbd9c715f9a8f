using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Interfaces;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Base.Interfaces;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// value type of byte array with optional parent
    /// </summary>
    internal class DaliByteArrayProperty : DaliBaseProperty
    {
        /// <summary>
        /// contructs an instance by using parent
        /// </summary>
        /// <param name="parent">specifies the parent of this instance</param>
        /// <param name="id">specifies a unique group + property identification</param>
        /// <param name="state">sets the property state</param>
        /// <param name="setterType">specifies the dali setter command sequence type</param>
        /// <param name="getterType">specifies the dali getter command sequence type</param>
        /// <param name="value">sets the current value of the property</param>
        /// <param name="priority">specifies the common update rate of the related event (low, medium, high)</param>
        /// <param name="expirationTimeRangeInMs">sets the expiration range of the cached value in milliseconds. If zero, the property is not cached</param>
        /// <param name="enableExternalChangeEvent">enables or disables notification of external property changes. External means that the property is not changed by the configurator.</param>
        /// <param name="instanceNo">optional parameter to specify the instance index, which is used by the ballast firmware</param>
        /// <param name="params">specifies a dictionary with custom parameters for the corresponding dali device class methods</param>
        public DaliByteArrayProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, byte[] value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null)
            : base(parent, id, state, setterType, getterType, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
        }

        /// <summary>
        /// initializes an instance depending on a specified value
        /// </summary>
        /// <param name="id">specifies a unique group + property id</param>
        /// <param name="value">specifies the current and start value of the property</param>
        /// <param name="priority">specifies the common update rate of the related event (low, medium, high)</param>
        /// <param name="expirationTimeRangeInMs">sets the expiration range of the cached value in milliseconds. If zero, the property is not cached</param>
        /// <param name="enableExternalChangeEvent">enables or disables notification of external property changes. External means that the property is not changed by the configurator.</param>
        /// <param name="instanceNo">optional parameter to specify the instance index, which is used by the ballast firmware</param>
        /// <param name="params">specifies a dictionary with custom parameters for the corresponding dali device class methods</param>
        public DaliByteArrayProperty(string id, ulong value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null)
            : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, BitConverter.GetBytes(value), priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // The ulong value reaches the base as its 8 bytes (BitConverter order); a null array
            // is still replaced by an empty one here, so later reads never see null.
            Value = Value ?? new byte[0];
        }

        /// <summary>
        /// gets or sets the actual value of the property
        /// </summary>
        public byte[] Value
        {
            // The cast throws if the base ever holds something other than a byte array.
            get { return (byte[])base.Value; }
            // Null is stored as an empty array, so readers can rely on a non-null value.
            set { base.Value = value ?? new byte[0]; }
        }

        /// <summary>
        /// gets or sets a confirmed value of the property
        /// </summary>
        public byte[] ConfirmedValue
        {
            get { return (byte[])base.ConfirmedValue; }
            // Same null rule as Value: a missing confirmed value becomes an empty array.
            set { base.ConfirmedValue = value ?? new byte[0]; }
        }

        /// <summary>
        /// compares this instance with another instance depending on the properties value
        /// </summary>
        /// <param name="obj">specifies the other instance</param>
        /// <returns>if true, the 'Value' properties of both instances match each other</returns>
        public override bool IsValueEquals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var daliProperty = (DaliByteArrayProperty)obj;
            // Reference equality covers the same array instance; otherwise the contents are
            // compared byte by byte, so two distinct arrays with equal bytes count as equal.
            return Value == daliProperty.Value || (Value != null && daliProperty.Value != null && Value.SequenceEqual(daliProperty.Value));
        }

        /// <summary>
        /// sets the value of the property directly with a specified gateway state
        /// </summary>
        /// <param name="value">byte array value to set</param>
        /// <param name="state">specifies the new state of the property</param>
        /// <param name="forceChangeEvent">changed events are forced (signals and signal objects)</param>
        /// <param name="deviceId">If the device ID of the last set command is known, it can include here</param>
        public void SetValue(byte[] value, ValueState state, bool forceChangeEvent = false, Guid deviceId = new Guid())
        {
            // Null input becomes an empty array before reaching the base, keeping the non-null
            // rule of Value.
            value = value ?? new byte[0];
            base.SetValue(value, state, forceChangeEvent, deviceId);
        }

        /// <summary>
        /// sets the value of the property directly and together with the current state of the property
        /// the property will be flagged as changed if his new value is different to the current value and/or if the ForceChanged flag is set to true.
        /// </summary>
        /// <param name="value">byte array value to set</param>
        /// <param name="forceChangeEvent">changed events are forced (signals and signal objects)</param>
        public void SetValueWithCurrentState(byte[] value, bool forceChangeEvent = false)
        {
            // Only the value changes; the state read here is passed back unchanged.
            var state = State;
            SetValue(value, state, forceChangeEvent);
        }

        /// <summary>
        /// updates the property by an array of dali command query results
        /// </summary>
        /// <param name="queryResults">specifies the query results</param>
        public override void UpdateByArray(List<byte> queryResults)
        {
            if (queryResults == null)
            {
                throw new ArgumentNullException("queryResults");
            }
            // The list is padded before conversion, so the stored array length follows
            // FillUpByteList with the arguments 8 and 0, not just the number of query results.
            FillUpByteList(queryResults, 8, 0);
            Value = queryResults.ToArray();
        }

        /// <summary>
        /// copies the value of the other property
        /// </summary>
        /// <param name="sourceProperty">specifies the other property</param>
        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            if (sourceProperty == null)
            {
                throw new ArgumentNullException("sourceProperty");
            }

            // A source of another property type is ignored without error, leaving this value
            // unchanged.
            var srcProperty = sourceProperty as DaliByteArrayProperty;
            if (srcProperty != null)
            {
                Value = srcProperty.Value;
            }
        }

        /// <summary>
        /// Orders by length first, then by the first differing byte as unsigned value; for example
        /// [1,2] is less than [0,0,0], and [1,5] is greater than [1,3].
        /// </summary>
        public override int CompareTo(object value)
        {
            var daliByteArrayProperty = value as DaliByteArrayProperty;
            if (!(value is DaliByteArrayProperty))
            {
                throw new ArgumentException("can only compare DaliByteArrayProperty types");
            }
            if (daliByteArrayProperty.Value == null)
            {
                throw new ArgumentException("can only compare DaliByteArrayProperty objects with valid value objects");
            }
            var byteArray1 = (byte[])Value;
            var byteArray2 = (byte[])daliByteArrayProperty.Value;
            // Value never returns null through the setter, but the base may hold a null array,
            // which is rejected here.
            if (byteArray1 == null || byteArray2 == null)
            {
                throw new ArgumentException("invalid value object type in DaliByteArrayProperty");
            }

            if (byteArray1.Length == byteArray2.Length)
            {
                for (var i = 0; i < byteArray1.Length; i++)
                {
                    if (byteArray1[i] != byteArray2[i])
                    {
                        // The bytes differ at this point, so the comparison only decides the sign.
                        return byteArray1[i] >= byteArray2[i] ? 1 : -1;
                    }
                }
                return 0;
            }
            if (byteArray1.Length < byteArray2.Length)
            {
                return -1;
            }
            return 1;
        }
    }
}
