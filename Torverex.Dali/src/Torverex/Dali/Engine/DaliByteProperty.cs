using System;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Base.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// value type of bytes
    /// </summary>
    internal class DaliByteProperty : DaliBaseProperty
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
        /// <param name="minValue">sets the minimal value of this instance</param>
        /// <param name="maxValue">sets the maximal value of this instance</param>
        /// <param name="priority">specifies the common update rate of the related event (low, medium, high)</param>
        /// <param name="expirationTimeRangeInMs">sets the expiration range of the cached value in milliseconds. If zero, the property is not cached</param>
        /// <param name="enableExternalChangeEvent">enables or disables notification of external property changes. External means that the property is not changed by the configurator.</param>
        /// <param name="instanceNo">optional parameter to specify the instance index, which is used by the ballast firmware</param>
        /// <param name="params">specifies a dictionary with custom parameters for the corresponding dali device class methods</param>
        public DaliByteProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, byte value, byte minValue, byte maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null)
            : base(parent, id, state, setterType, getterType, CorrectValueByMinMax(value, minValue, maxValue, null), priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // The value was already clamped in the base call with no exceptional values, since the
            // instance list is not available before the constructor body runs.
            MinValue = minValue;
            MaxValue = maxValue;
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
        public DaliByteProperty(string id, byte value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null)
            : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // Without given bounds the full byte range 0..255 applies.
            MinValue = 0;
            MaxValue = 255;
            // ExceptionalValues is still unset here, so this clamp uses the bounds only.
            Value = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// gets the minimal value of this instance
        /// </summary>
        public byte MinValue { get; private set; }

        /// <summary>
        /// gets the maximal value of this instance
        /// </summary>
        public byte MaxValue { get; private set; }

        /// <summary>
        /// gets or sets the actual value of the property
        /// </summary>
        public byte Value
        {
            // Convert.ToByte throws if the base holds a value outside 0..255 or one not
            // convertible to a byte.
            get { return Convert.ToByte(base.Value); }
            // Every write goes through the min/max correction, so MinValue and MaxValue must be
            // set before Value is used.
            set { base.Value = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues); }
        }

        /// <summary>
        /// gets or sets a confirmed value of the property
        /// </summary>
        public byte ConfirmedValue
        {
            get { return Convert.ToByte(base.ConfirmedValue); }
            set { base.ConfirmedValue = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues); }
        }

        /// <summary>
        /// gets or sets a list of exceptional values, which should be ignored in case of a conversion to or from this type
        /// </summary>
        public List<byte> ExceptionalValues { get; set; }

        /// <summary>
        /// sets new min max values for this object from and to a this byte property
        /// </summary>
        /// <param name="minValue">min value of this instance</param>
        /// <param name="maxValue">max value of this instance</param>
        public void SetMinMax(byte minValue, byte maxValue)
        {
            //correct min max
            MinValue = minValue < maxValue ? minValue : maxValue;
            // Swapped bounds are accepted and ordered, so SetMinMax(200, 10) gives MinValue 10 and
            // MaxValue 200.
            MaxValue = minValue < maxValue ? maxValue : minValue;
            // The current value is re-clamped so it stays inside the new bounds.
            Value = CorrectValueByMinMax(Value, MinValue, MaxValue, ExceptionalValues);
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
            var daliProperty = (DaliByteProperty)obj;
            return Value == daliProperty.Value;
        }

        /// <summary>
        /// sets the value of the property directly and with a specified gateway state (byte version)
        /// Corrects the value depending on given min max values.
        /// </summary>
        /// <param name="value">byte value to set</param>
        /// <param name="state">specifies the new state of the property</param>
        /// <param name="forceChangeEvent">changed event are forced (signals and signal objects)</param>
        /// <param name="deviceId">If the device ID of the last set command is known, it can include here</param>
        public void SetValue(byte value, ValueState state, bool forceChangeEvent = false, Guid deviceId = new Guid())
        {
            // The correction runs before the base sees the value, so forced change events also
            // carry the corrected value.
            base.SetValue(CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues), state, forceChangeEvent, deviceId);
        }

        /// <summary>
        /// sets the value of the property directly and together with the current state of the property
        /// the property will be flagged as changed if his new value is different to the current value and/or if the ForceChanged flag is set to true.
        /// </summary>
        /// <param name="value">byte value to set</param>
        /// <param name="forceChangeEvent">changed events are forced (signals and signal objects)</param>
        public void SetValueWithCurrentState(byte value, bool forceChangeEvent = false)
        {
            var state = State;
            SetValue(value, state, forceChangeEvent);
        }

        /// <summary>
        /// updates the property by an array of DALI command query results
        /// </summary>
        /// <param name="queryResults">specifies the query results</param>
        public override void UpdateByArray(List<byte> queryResults)
        {
            if (queryResults == null)
            {
                throw new ArgumentNullException("queryResults");
            }
            // An empty result list leaves the value unchanged; only the first byte is used when
            // there are more.
            if (queryResults.Count < 1)
            {
                return;
            }
            Value = queryResults[0];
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

            // Sources of other property types are ignored; DaliByteBankProperty also matches here
            // because it derives from DaliByteProperty.
            var srcProperty = sourceProperty as DaliByteProperty;
            if (srcProperty != null)
            {
                Value = srcProperty.Value;
            }
        }
    }
}
