namespace Torverex.Dali.Engine
{
    ///<summary> DALI Double property </summary>
    internal class DaliDoubleProperty : DaliBaseProperty
    {
        /// <summary> Tolerance to compare value </summary>
        public double CompareTolerance = 1e-05;

        /// <summary> Constructor with double </summary>
        /// <param name="parent">Parent property</param>
        /// <param name="id">Unique ID</param>
        /// <param name="state">Initial state of the property</param>
        /// <param name="setterType">Sequence type of setter</param>
        /// <param name="getterType">Sequence type of getter</param>
        /// <param name="value">Value</param>
        /// <param name="minValue">Min-range of value</param>
        /// <param name="maxValue">Max-range of value</param>
        /// <param name="priority">Update priority, if properties have to be updated</param>
        /// <param name="expirationTimeRangeInMs">Time range, when the property will be updated again</param>
        /// <param name="enableExternalChangeEvent">Specifies if the external change event is enabled</param>
        /// <param name="instanceNo">Instance no of property</param>
        /// <param name="params">Optional parameters</param>
        /// <param name="compareTolerance">Tolerance to compare value</param>
        public DaliDoubleProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, double value, double minValue, double maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, System.Collections.Generic.Dictionary<string, object> @params = null, double compareTolerance = 0.00001)
            : base(parent, id, state, setterType, getterType, CorrectValueByMinMax<double>(value, minValue, maxValue, null), priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // The tolerance set here replaces the field initializer, so IsValueEquals always uses
            // the constructor argument.
            this.CompareTolerance = compareTolerance;
            // Min and max are stored after the base call, so the initial value was clamped
            // directly against the arguments and without exceptional values.
            this.MinValue = minValue;
            // No ordering check is made here, unlike SetMinMax, so a caller passing min above max
            // keeps that order.
            this.MaxValue = maxValue;
        }
        /// <summary>
        /// Constructor with value
        /// </summary>
        /// <param name="id">Unique ID</param>
        /// <param name="value">Value</param>
        /// <param name="priority">Update priority, if properties have to be updated</param>
        /// <param name="expirationTimeRangeInMs">Time range, when the property will be updated again</param>
        /// <param name="enableExternalChangeEvent">Specifies if the external change event is enabled</param>
        /// <param name="instanceNo">Instance no of property</param>
        /// <param name="params">Optional parameters</param>
        /// <param name="compareTolerance">Tolerance to compare value</param>
        public DaliDoubleProperty(string id, double value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, System.Collections.Generic.Dictionary<string, object> @params = null, double compareTolerance = 0.00001)
            : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // The base constructor received the raw value because MinValue and MaxValue cannot be
            // set before the base call.
            this.CompareTolerance = compareTolerance;
            // The full double range is used, so clamping below only rejects what
            // CorrectValueByMinMax itself treats as out of range.
            this.MinValue = double.MinValue;
            this.MaxValue = double.MaxValue;
            // ExceptionalValues is still null at this point, so no exceptional value can apply
            // during construction.
            this.Value = CorrectValueByMinMax(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        /// <summary> double value which has to be determined by getter </summary>
        public double MinValue { get; private set; }
        /// <summary> double value which has to be determined by getter </summary>
        public double MaxValue { get; private set; }
        /// <summary> double value which has to be set by setter </summary>
        public double Value
        {
            get { return System.Convert.ToDouble(base.Value); }
            // Every assignment is clamped to the current range, so Value stays within MinValue and
            // MaxValue unless it is listed in ExceptionalValues.
            set { base.Value = CorrectValueByMinMax(value, this.MinValue, this.MaxValue, this.ExceptionalValues); }
        }
        /// <summary> double value which has been determined by getter </summary>
        public double ConfirmedValue
        {
            get { return System.Convert.ToDouble(base.ConfirmedValue); }
            // The confirmed value is clamped with the same rules as Value, so a reply outside the
            // range is stored clamped.
            set { base.ConfirmedValue = CorrectValueByMinMax(value, this.MinValue, this.MaxValue, this.ExceptionalValues); }
        }
        /// <summary>
        /// Values listed here are passed to CorrectValueByMinMax on every set; null means no
        /// exceptions.
        /// </summary>
        public System.Collections.Generic.List<double> ExceptionalValues { get; set; }
        /// <summary>
        /// Sets the min and max range
        /// </summary>
        /// <param name="minValue">Min</param>
        /// <param name="maxValue">Max</param>
        public void SetMinMax(double minValue, double maxValue)
        {
            // The arguments are reordered so a swapped pair still gives a valid range, e.g. (10,
            // 2) becomes min 2 and max 10.
            this.MinValue = minValue < maxValue ? minValue : maxValue;
            this.MaxValue = minValue < maxValue ? maxValue : minValue;
            // The current value is clamped again because it may lie outside the new range.
            this.Value = CorrectValueByMinMax(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }
        /// <summary>
        /// Indicates if value is equal to passed value
        /// </summary>
        /// <param name="obj">Value</param>
        /// <returns>True, if both values are equal</returns>
        public override bool IsValueEquals(object obj)
        {
            // Only an instance of exactly this class compares as equal; a derived class instance
            // returns false.
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            DaliDoubleProperty objectToBeCompared = (DaliDoubleProperty)obj;
            // The comparison is strict, so values differing by exactly the tolerance count as
            // unequal; with 1e-05, 1.0 and 1.00001 are unequal.
            return System.Math.Abs(this.Value - objectToBeCompared.Value) < this.CompareTolerance;
        }
        /// <summary>
        /// Sets the new value
        /// </summary>
        /// <param name="value">New value</param>
        /// <param name="state">New state</param>
        /// <param name="forceChangeEvent">Specifies if event has to be fired even if value does not changed</param>
        /// <param name="deviceId">Id of device</param>
        public void SetValue(double value, ValueState state, bool forceChangeEvent = false, System.Guid deviceId = new System.Guid())
        {
            // The value is clamped before the base SetValue so the change event and state see the
            // corrected value.
            this.SetValue((object)CorrectValueByMinMax(value, this.MinValue, this.MaxValue, this.ExceptionalValues), state, forceChangeEvent, deviceId);
        }
        /// <summary>
        /// Sets value with current state flag
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="forceChangeEvent">Optional flag, if change event is forced</param>
        public void SetValueWithCurrentState(double value, bool forceChangeEvent = false)
        {
            // The current state is read first so only the value changes and the state flag is
            // kept.
            ValueState state = this.State;
            this.SetValue(value, state, forceChangeEvent);
        }
        /// <summary>
        /// Updates value by list of bytes
        /// </summary>
        /// <param name="queryResults">List of bytes</param>
        public override void UpdateByArray(System.Collections.Generic.List<byte> queryResults)
        {
        }
        /// <summary>
        /// Copies the value of given double property
        /// </summary>
        /// <param name="sourceProperty">Source property</param>
        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            // A null source throws, while a source of another property type is silently ignored.
            if (sourceProperty == null)
                throw new System.ArgumentNullException(nameof(sourceProperty));
            if (sourceProperty is DaliDoubleProperty p)
                this.Value = p.Value;
        }
    }
}
