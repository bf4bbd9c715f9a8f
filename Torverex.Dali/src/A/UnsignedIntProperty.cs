using System;
using System.Collections.Generic;
using Torverex.Dali;

namespace A
{
    /// <summary>
    /// Stores an unsigned 32-bit property on top of DH. Every write, whether through Value,
    /// RawValue, SetRange or SetValue, first passes the number through L&lt;uint&gt; with MinValue,
    /// MaxValue and ExceptionalValues. Bytes read by H and values copied by N go through the Value
    /// setter. The static helpers only convert between a uint and four bytes.
    /// </summary>
    internal sealed class UnsignedIntProperty : DH
    {
        /// <summary>
        /// Minimum allowed value for this property.
        /// </summary>
        private uint minValue;

        /// <summary>
        /// Maximum allowed value for this property.
        /// </summary>
        private uint maxValue;

        /// <summary>
        /// Values allowed besides the range.
        /// </summary>
        private List<uint> exceptionalValues;

        /// <summary>
        /// L&lt;uint&gt; receives a null exceptional list here because the base constructor runs
        /// before MinValue and MaxValue are assigned.
        /// </summary>
        public UnsignedIntProperty(EH container, string name, YH origin, TBP.EBP readLevel, TBP.EBP writeLevel, uint value, uint minValue, uint maxValue, TH type, uint address, bool isReadOnly, Dictionary<string, object> metadata = null) : base(container, name, origin, readLevel, writeLevel, L<uint>(value, minValue, maxValue, null), type, address, isReadOnly, metadata)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// public constructor for deserializing
        /// </summary>
        public UnsignedIntProperty(string name, uint value, TH type, uint address, bool isReadOnly, Dictionary<string, object> metadata = null) : base(null, name, YH.P, TBP.EBP.P, TBP.EBP.P, value, type, address, isReadOnly, metadata)
        {
            // Sets the full uint range and then routes the value through the Value setter again,
            // which writes it to base.T.
            MinValue = 0;
            MaxValue = uint.MaxValue;
            Value = L<uint>(value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// Minimum allowed value for this property.
        /// </summary>
        public uint MinValue
        {
            get => minValue;
            private set => minValue = value;
        }

        /// <summary>
        /// Maximum allowed value for this property.
        /// </summary>
        public uint MaxValue
        {
            get => maxValue;
            private set => maxValue = value;
        }

        /// <remarks />
        public uint Value
        {
            // Value works on base.T, while RawValue below works on base.L, and both setters apply
            // the same bounds.
            get => Convert.ToUInt32(base.T);
            set => base.T = L<uint>(value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <remarks />
        public uint RawValue
        {
            get => Convert.ToUInt32(base.L);
            set => base.L = L<uint>(value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// This list is null until assigned, and it is passed as the fourth argument of every
        /// L&lt;uint&gt; call after construction.
        /// </summary>
        public List<uint> ExceptionalValues
        {
            get => exceptionalValues;
            set => exceptionalValues = value;
        }

        /// <summary>
        /// Accepts the bounds in either order, so SetRange(10, 5) gives MinValue 5 and MaxValue 10.
        /// The current Value is then passed through L&lt;uint&gt; against the new bounds.
        /// </summary>
        public void SetRange(uint first, uint second)
        {
            MinValue = first < second ? first : second;
            MaxValue = first < second ? second : first;
            Value = L<uint>(Value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// Checks two properties for an equal value.
        /// </summary>
        /// <param name="obj">property instance to compare with</param>
        /// <returns>true or false depending of object contents</returns>
        public override bool Q(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The runtime types must match exactly. Only Value is then compared, not the bounds or
            // the name.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            UnsignedIntProperty other = (UnsignedIntProperty)obj;

            return Value == other.Value;
        }

        public void SetValue(uint value, YH source, bool force = false)
        {
            L(L<uint>(value, MinValue, MaxValue, ExceptionalValues), source, force);
        }

        public void SetValue(uint value, bool force = false)
        {
            // Takes the source from the inherited L member and then follows the overload above.
            YH source = base.L;
            SetValue(value, source, force);
        }

        /// <summary>
        /// Reads the value from a byte collection.
        /// </summary>
        /// <param name="bytes">content byte list</param>
        public override void H(List<byte> bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(CRP.P(6704));
            }

            // BitConverter reads the first four bytes in the platform's byte order, and any
            // further bytes are ignored.
            L(bytes, 4, 0);
            byte[] data = bytes.ToArray();
            Value = BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Copies the value of another property.
        /// </summary>
        public override void N(DH property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(CRP.P(6729));
            }

            // An argument of any other DH type leaves this value unchanged without raising an
            // error.
            UnsignedIntProperty other = property as UnsignedIntProperty;
            if (other != null)
            {
                Value = other.Value;
            }
        }

        /// <summary>
        /// These four helpers only forward to DaliGeneric, so the byte order of the components is
        /// decided there.
        /// </summary>
        public static void UIntToRgbw(uint value, out byte first, out byte second, out byte third, out byte fourth)
        {
            DaliGeneric.UIntToRgbw(value, out first, out second, out third, out fourth);
        }

        public static void UIntToArgb(uint value, out byte first, out byte second, out byte third, out byte fourth)
        {
            DaliGeneric.UIntToArgb(value, out first, out second, out third, out fourth);
        }

        public static uint ArgbToUInt(byte first, byte second, byte third, byte fourth)
        {
            return DaliGeneric.ArgbToUInt(first, second, third, fourth);
        }

        public static uint RgbwToUInt(byte first, byte second, byte third, byte fourth)
        {
            return DaliGeneric.RgbwToUInt(first, second, third, fourth);
        }
    }
}
