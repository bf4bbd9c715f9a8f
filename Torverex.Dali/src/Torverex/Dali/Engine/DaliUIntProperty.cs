/*
 * Unsigned 32-bit DALI property on top of DaliBaseProperty, which stores the value as an object.
 * The Value, ConfirmedValue and SetValue write paths pass the number through CorrectValueByMinMax
 * with the current bounds and ExceptionalValues before it reaches the base. Query replies arrive
 * as byte lists through UpdateByArray, and the static helpers forward packing between a uint and
 * four colour bytes to DaliGeneric.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    internal class DaliUIntProperty : DaliBaseProperty
    {
        #region Constructors.

        /// <summary>
        /// The base constructor runs before MinValue and MaxValue are assigned, so the initial
        /// value is bounded with the constructor's own arguments, through the overload without
        /// ExceptionalValues.
        /// </summary>
        public DaliUIntProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, uint value, uint minValue, uint maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(parent, id, state, setterType, getterType, CorrectValueByMinMax(value, minValue, maxValue), priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public DaliUIntProperty(string id, uint value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null) : base(null, id, ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            MinValue = uint.MinValue;
            MaxValue = uint.MaxValue;
            // ExceptionalValues is still null at this point, since nothing has assigned it yet.
            Value = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        #endregion

        #region Properties.

        public uint MinValue { get; private set; }
        public uint MaxValue { get; private set; }

        public uint Value
        {
            get => Convert.ToUInt32(base.Value);
            set => base.Value = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        public uint ConfirmedValue
        {
            get => Convert.ToUInt32(base.ConfirmedValue);
            set => base.ConfirmedValue = CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues);
        }

        public List<uint> ExceptionalValues { get; set; }

        #endregion

        #region Methods.

        public void SetMinMax(uint minValue, uint maxValue)
        {
            // Reversed bounds are swapped, so (10, 3) gives 3..10, and equal bounds give a single
            // allowed value. The current Value is then passed through CorrectValueByMinMax again
            // with the new bounds.
            MinValue = minValue < maxValue ? minValue : maxValue;
            MaxValue = minValue < maxValue ? maxValue : minValue;
            Value = CorrectValueByMinMax(Value, MinValue, MaxValue, ExceptionalValues);
        }

        public override bool IsValueEquals(object obj)
        {
            if (obj == null) return false;
            // Exact type comparison: a subclass instance holding the same number is not equal.
            if (GetType() != obj.GetType()) return false;
            var prop = (DaliUIntProperty) obj;
            return Value == prop.Value;
        }

        public void SetValue(uint value, ValueState state, bool forceChangeEvent = false, Guid deviceId = default)
        {
            // The cast to object selects the base SetValue overload instead of recursing into this
            // one.
            SetValue((object) CorrectValueByMinMax(value, MinValue, MaxValue, ExceptionalValues), state, forceChangeEvent, deviceId);
        }

        public void SetValueWithCurrentState(uint value, bool forceChangeEvent = false)
        {
            var state = State;
            SetValue(value, state, forceChangeEvent);
        }

        public override void UpdateByArray(List<byte> queryResults)
        {
            if (queryResults == null) throw new ArgumentNullException(nameof(queryResults));
            // BitConverter.ToUInt32 throws when fewer than four bytes follow index 0, so the list
            // is first handed to FillUpByteList with length 4 and filler 0. The bytes are read in
            // platform order, so on little-endian hardware [0x01, 0x02, 0x00, 0x00] yields 513.
            FillUpByteList(queryResults, 4, 0);
            var matrix = queryResults.ToArray();
            Value = BitConverter.ToUInt32(matrix, 0);
        }

        public override void CopyValue(DaliBaseProperty sourceProperty)
        {
            if (sourceProperty == null) throw new ArgumentNullException(nameof(sourceProperty));
            // Ignores a source of another property type; the copied number is bounded again by
            // this property's own limits through the Value setter.
            if (sourceProperty is DaliUIntProperty property) Value = property.Value;
        }

        public static void UIntToRgbw(uint value, out byte red, out byte green, out byte blue, out byte white)
        {
            DaliGeneric.UIntToRgbw(value, out red, out green, out blue, out white);
        }

        public static void UIntToArgb(uint value, out byte alpha, out byte red, out byte green, out byte blue)
        {
            DaliGeneric.UIntToArgb(value, out alpha, out red, out green, out blue);
        }

        public static uint ArgbToUInt(byte alpha, byte red, byte green, byte blue)
        {
            return DaliGeneric.ArgbToUInt(alpha, red, green, blue);
        }

        public static uint RgbwToUInt(byte red, byte green, byte blue, byte white)
        {
            return DaliGeneric.RgbwToUInt(red, green, blue, white);
        }

        #endregion
    }
}
