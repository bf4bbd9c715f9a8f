using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
    ///<summary> DALI Guid property </summary>
    internal class DaliGuidProperty : DaliBaseProperty
    {
        /// <summary> Constructor with Guid </summary>
        public DaliGuidProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, System.Guid value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, System.Collections.Generic.Dictionary<string, object> @params = null)
            : base(parent, id, state, setterType, getterType, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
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
        public DaliGuidProperty(string id, System.Guid value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, System.Collections.Generic.Dictionary<string, object> @params = null)
            : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // This only repeats what the base constructor already received, as Guid has no range
            // to correct.
            this.Value = value;
        }

        /// <summary> Guid value which has to be set by setter </summary>
        public System.Guid Value
        {
            // The unboxing cast requires the base to hold a boxed Guid; any other stored type
            // throws InvalidCastException.
            get { return (System.Guid)base.Value; }
            set { base.Value = value; }
        }
        /// <summary> Guid value which has been determined by getter </summary>
        public System.Guid ConfirmedValue
        {
            // This unboxing cast throws if no Guid was ever confirmed and the base holds another
            // type or null.
            get { return (System.Guid)base.ConfirmedValue; }
            set { base.ConfirmedValue = value; }
        }
        /// <summary> List of exceptional values </summary>
        public List<uint> ExceptionalValues { get; set; }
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
            DaliGuidProperty objectToBeCompared = (DaliGuidProperty)obj;
            // Guid equality compares all sixteen bytes, so no tolerance applies.
            return this.Value == objectToBeCompared.Value;
        }
        /// <summary>
        /// Sets the new value
        /// </summary>
        /// <param name="value">New value</param>
        /// <param name="state">New state</param>
        /// <param name="forceChangeEvent">Specifies if event has to be fired even if value does not changed</param>
        /// <param name="deviceId">Id of device</param>
        public void SetValue(System.Guid value, ValueState state, bool forceChangeEvent = false, System.Guid deviceId = new System.Guid())
        {
            // The Guid is boxed and passed on as is, so Value reads it back unchanged.
            this.SetValue((object)value, state, forceChangeEvent, deviceId);
        }
        /// <summary>
        /// Sets value with current state flag
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="forceChangeEvent">Optional flag, if change event is forced</param>
        public void SetValueWithCurrentState(System.Guid value, bool forceChangeEvent = false)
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
            if (queryResults == null)
                throw new System.ArgumentNullException(nameof(queryResults));
            // The list is padded with zero bytes to the sixteen-byte size of a Guid so the Guid
            // constructor gets enough bytes.
            DaliBaseProperty.FillUpByteList(queryResults, System.Runtime.InteropServices.Marshal.SizeOf(new System.Guid()), 0);
            // The array is taken after padding; a list longer than sixteen bytes is not truncated.
            byte[] tempArray = queryResults.ToArray();
            // The Guid constructor requires exactly sixteen bytes and throws ArgumentException for
            // any other length.
            this.Value = new System.Guid(tempArray);
        }
        /// <summary>
        /// Copies the value of given Guid property
        /// </summary>
        /// <param name="sourceProperty">Source property</param>
        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            // A null source throws, while a source of another property type is silently ignored.
            if (sourceProperty == null)
                throw new System.ArgumentNullException(nameof(sourceProperty));
            if (sourceProperty is DaliGuidProperty p)
                this.Value = p.Value;
        }
    }
}
