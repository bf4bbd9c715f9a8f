/*
 * Text-valued DALI property built on DaliBaseProperty, which holds the value as an object; the
 * typed Value converts it back to a string on read and stores it unchanged on write. The parented
 * constructor takes its command types and state from the caller, while the parentless one starts
 * in Initial state with no command sequences. ConfirmedValue is exposed as a byte bounded by
 * MinValue, MaxValue and ExceptionalValues.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    internal class DaliStringProperty : DaliBaseProperty
    {
        #region Constructors.

        public DaliStringProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, string value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(parent, id, state, setterType, getterType, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            // MinValue and MaxValue have no setters, so the bounds chosen here and in the other
            // constructor stay fixed for the object's lifetime.
            MinValue = 0;
            MaxValue = 0;
        }

        public DaliStringProperty(string id, string value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            MinValue = 0;
            MaxValue = 255;
            Value = value;
        }

        #endregion

        #region Properties.

        public byte MinValue { get; }
        public byte MaxValue { get; }

        public string Value
        {
            // Convert.ToString returns an empty string when the stored object is null.
            get => Convert.ToString(base.Value);
            set => base.Value = value;
        }

        public byte ConfirmedValue
        {
            get => Convert.ToByte(base.ConfirmedValue);
            set => base.ConfirmedValue = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        public List<byte> ExceptionalValues { get; set; }

        #endregion

        #region Methods.

        public void SetMinMax(byte minValue, byte maxValue)
        {
        }

        public override bool IsValueEquals(object obj)
        {
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            var prop = (DaliStringProperty)obj;
            // Uses string equality, which is ordinal and case-sensitive. The exact-type check
            // above means a derived type is never equal to this one.
            return Value == prop.Value;
        }

        public void SetValue(string value, ValueState state, bool forceChangeEvent = false, Guid deviceId = default)
        {
            base.SetValue(value, state, forceChangeEvent, deviceId);
        }

        public void SetValueWithCurrentState(string value, bool forceChangeEvent = false)
        {
            // Re-passes the current State so only the value changes.
            var state = State;
            SetValue(value, state, forceChangeEvent);
        }

        public override void UpdateByArray(List<byte> queryResults)
        {
        }

        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            if (sourceProperty == null) throw new ArgumentNullException(nameof(sourceProperty));
            // A null source throws, while a source of another property type is ignored without
            // error.
            if (sourceProperty is DaliStringProperty property) Value = property.Value;
        }

        #endregion
    }
}
