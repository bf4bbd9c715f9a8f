/*
 * Unsigned 64-bit counterpart of the uint property: the value lives as an object in
 * DaliBaseProperty, and the typed Value and ConfirmedValue convert it with Convert.ToUInt64.
 * Writes through Value, ConfirmedValue and SetValue go through CorrectValueByMinMax with the
 * current bounds and ExceptionalValues. UpdateByArray turns an eight-byte query reply into a
 * confirmed value tagged with the device id.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    internal class DaliULongProperty : DaliBaseProperty
    {
        #region Constructors.

        /// <summary>
        /// The base call runs before MinValue and MaxValue are set, so the initial value is bounded
        /// with the constructor arguments and without ExceptionalValues.
        /// </summary>
        public DaliULongProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, ulong value, ulong minValue, ulong maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(parent, id, state, setterType, getterType, CorrectValueByMinMax(value, minValue, maxValue), priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public DaliULongProperty(string id, ulong value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            MinValue = ulong.MinValue;
            MaxValue = ulong.MaxValue;
            // Reads the value the base constructor stored and bounds it with the full ulong range;
            // ExceptionalValues is still null here.
            Value = CorrectValueByMinMax(Value, MinValue, MaxValue);
        }

        #endregion

        public ulong MinValue { get; private set; }

        public ulong MaxValue { get; private set; }

        public List<ulong> ExceptionalValues { get; set; }

        #region Properties.

        public ulong Value
        {
            get => Convert.ToUInt64(base.Value);
            set => base.Value = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        public ulong ConfirmedValue
        {
            get => Convert.ToUInt64(base.ConfirmedValue);
            set => base.ConfirmedValue = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }


        public void SetMinMax(ulong minValue, ulong maxValue)
        {
            // Swaps reversed bounds, so (100, 20) gives 20..100, then runs the current Value
            // through CorrectValueByMinMax again.
            MinValue = minValue < maxValue ? minValue : maxValue;
            MaxValue = minValue < maxValue ? maxValue : minValue;
            Value = CorrectValueByMinMax(Value, MinValue, MaxValue, ExceptionalValues);
        }

        public override bool IsValueEquals(object obj)
        {
            if (obj == null) return false;
            // A DaliULongBankProperty and a plain DaliULongProperty with equal numbers compare
            // unequal because their runtime types differ.
            if (GetType() != obj.GetType()) return false;
            var prop = (DaliULongProperty) obj;
            return Value == prop.Value;
        }

        public void SetValue(ulong value, ValueState state, bool forceChangeEvent = false, Guid deviceId = default)
        {
            // Casting to object routes the call to the base SetValue overload rather than back
            // into this method.
            SetValue((object) CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues), state, forceChangeEvent, deviceId);
        }

        /// <summary>
        /// Takes a long, which has no implicit conversion to ulong, so negatives map to the minimum
        /// and the result goes through the clamping ulong overload.
        /// </summary>
        public void SetValueWithCurrentState(long value, bool forceChangeEvent = false)
        {
            var state = State;
            SetValue(value < 0 ? MinValue : (ulong) value, state, forceChangeEvent);
        }

        public override void UpdateByArray(List<byte> queryResults)
        {
            if (queryResults == null) throw new ArgumentNullException(nameof(queryResults));
            // BitConverter.ToUInt64 needs eight bytes from index 0 and reads them in platform
            // order. Unlike the uint property, the result is stored with Confirmed state and the
            // device id instead of through the Value setter.
            FillUpByteList(queryResults, 8, 0);
            var matrix = queryResults.ToArray();
            SetValue(BitConverter.ToUInt64(matrix, 0), ValueState.Confirmed, false, GetDeviceId());
        }

        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            if (sourceProperty == null) throw new ArgumentNullException(nameof(sourceProperty));
            if (sourceProperty is DaliULongProperty property) Value = property.Value;
        }

        #endregion
    }
}
