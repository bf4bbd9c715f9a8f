using Torverex.Base.Localization;
using System;
using System.Collections.Generic;
namespace Torverex.Devices.Concrete.Lighting.Dali.Internal
{
    /// <summary>
    /// Signed Word Point
    /// </summary>
    internal sealed class SWP : DaliPoint
    {
        private int minValue;
        private int maxValue;
        private List<int> exceptionalValues;

        /// <summary>
        /// The default is limited before the base call because the min and max fields are not
        /// assigned until the constructor body runs.
        /// </summary>
        public SWP(DaliDevice dev, string name, PointAccessMode pointAccessMode, PointLimits.LimitMode typeMinMaxValue, PointLimits.LimitMode typeUnknownValue, int defaultValue, int minValue, int maxValue, PollingType pType, uint refreshInterval, bool allowNotify, Dictionary<string, object> dataStore = null)
            : base(dev, name, pointAccessMode, typeMinMaxValue, typeUnknownValue, LimitValue<int>(defaultValue, minValue, maxValue, null), pType, refreshInterval, allowNotify, dataStore)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// SWP Constructor
        /// </summary>
        /// <param name="name">Point Name</param>
        /// <param name="defaultVal">Default Value</param>
        /// <param name="pt">Polling type</param>
        /// <param name="refreshInterval">Refresh interval.</param>
        /// <param name="allowNotify">For dynamic discovery of points. When true, the point will be included in events transmitted to data source like polling etc. Points may be excluded depending on the data source settings.</param>
        /// <param name="dataStore">Values that are unique to the implementation are stored in this associative array of key-value pairs.</param>
        public SWP(string name, int defaultVal, PollingType pt, uint refreshInterval, bool allowNotify, Dictionary<string, object> dataStore = null)
            : base(null, name, PointAccessMode.IsReadWrite, PointLimits.LimitMode.IsStrict, PointLimits.LimitMode.IsStrict, defaultVal, pt, refreshInterval, allowNotify, dataStore)
        {
            this.minValue = Int32.MinValue;
            this.maxValue = Int32.MaxValue;
            // The base constructor received the raw default. Here the limit runs only after the
            // full Int32 range is stored, and no exceptional values are set yet.
            ValueToSet = LimitValue<int>(defaultVal, minValue, maxValue, null);
        }

        /// <summary>
        /// Minimum Value
        /// </summary>
        public int MinValue { get => minValue; private set => minValue = value; }
        /// <summary>
        /// Maximum Value
        /// </summary>
        public int MaxValue { get => maxValue; private set => maxValue = value; }

        /// <summary>
        /// Exceptional values can be represent what is not within the range.
        /// </summary>
        public List<int> ExceptionalValues { get => exceptionalValues; set => exceptionalValues = value; }

        /// <summary>
        /// Value to get
        /// </summary>
        public new int ValueToGet { get => Convert.ToInt32(base.ValueToGet); set => base.ValueToGet = LimitValue(value, MinValue, MaxValue, ExceptionalValues); }
        /// <summary>
        /// Value to set
        /// </summary>
        public new int ValueToSet { get => Convert.ToInt32(base.ValueToSet); set => base.ValueToSet = LimitValue(value, MinValue, MaxValue, ExceptionalValues); }
        /// <summary>
        /// Set min and max value.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetMinMaxValue(int min, int max)
        {
            // Reversed bounds are swapped, so SetMinMaxValue(50, 10) gives a range of 10 to 50.
            // Equal bounds give a single allowed value.
            MinValue = min < max ? min : max;
            MaxValue = min < max ? max : min;
            // The stored value is limited again after the range changes, so it never stays outside
            // the new bounds.
            ValueToSet = LimitValue(ValueToSet, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// Determine the identity
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool ValueEquals(Object obj)
        {
            // Only another SWP can compare equal. Points of other types never match, even when
            // they hold the same number.
            if (obj == null || GetType() != obj.GetType())
                return false;
            var swp = (SWP)obj;
            return this.ValueToSet == swp.ValueToSet;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="label">The label.</param>
        /// <param name="suppressEvent"><c>true</c> to suppress event, <c>false</c> to not</param>
        public void SetValue(int newValue, PointAccessMode label, bool suppressEvent = false)
        {
            // The value is limited before it is passed to the object overload, so exceptional
            // values go through unchanged and everything else is kept within range.
            SetValue((object)LimitValue<int>(newValue, MinValue, MaxValue, ExceptionalValues), label, suppressEvent);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="suppressEvent"><c>true</c> to suppress event, <c>false</c> to not</param>
        public void SetValue(int newValue, bool suppressEvent = false)
        {
            // The point's current quality label is kept for this write.
            var label = QualityLabel;
            SetValue(newValue, label, suppressEvent);
        }

        /// <summary>
        /// Sets the value from bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException">value</exception>
        public override void SetValueFromBytes(List<byte> value)
        {
            if (value == null)
                throw new ArgumentNullException(UserMessages.GetMessage(6704));
            // Fewer than four bytes are ignored without error and leave the value unchanged. Bytes
            // after the first four are not read.
            if (value.Count < 4)
            {
                return;
            }
            var bytes = value.ToArray();
                // Bytes are read in machine byte order, which is little-endian on usual .NET
                // Framework hosts, so 10 00 00 00 gives 16. The setter then limits the result to
                // the current range.
                ValueToSet = BitConverter.ToInt32(bytes, 0);
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override void SetValue(DaliPoint newValueSourcePoint)
        {
            if (newValueSourcePoint == null)
                throw new ArgumentNullException(UserMessages.GetMessage(6729));
            var swp = newValueSourcePoint as SWP;
            // A source point of another type is ignored without error.
            if (swp != null)
                ValueToSet = swp.ValueToSet;
        }
    }
}
