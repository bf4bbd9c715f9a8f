using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class BankUnsignedLongProperty : UnsignedLongProperty, IBankCell
    {
        /// <summary>
        /// Dali bank index
        /// </summary>
        private byte bankIndex;

        /// <summary>
        /// Dali bank cell index
        /// </summary>
        private byte cellIndex;

        private byte cellCount;

        /// <summary>
        /// The bank index, cell index and cell count place the value in device memory banks. They
        /// are set only by this constructor; the deserializing constructor leaves them at 0.
        /// </summary>
        public BankUnsignedLongProperty(EH container, string name, DH.YH origin, TBP.EBP readLevel, TBP.EBP writeLevel, ulong value, ulong minValue, ulong maxValue, DH.TH type, uint address, byte bankIndex, byte cellIndex, byte cellCount, bool isReadOnly) : base(container, name, origin, readLevel, writeLevel, value, minValue, maxValue, type, address, isReadOnly, null)
        {
            BankIndex = bankIndex;
            CellIndex = cellIndex;
            CellCount = cellCount;
        }

        /// <summary>
        /// public constructor for deserializing
        /// </summary>
        public BankUnsignedLongProperty(string name, ulong value, DH.TH type, uint address, bool isReadOnly) : base(name, value, type, address, isReadOnly, null)
        {
        }

        /// <summary>
        /// Dali bank index
        /// </summary>
        public byte BankIndex
        {
            get => bankIndex;
            set => bankIndex = value;
        }

        /// <summary>
        /// Dali bank cell index
        /// </summary>
        public byte CellIndex
        {
            get => cellIndex;
            set => cellIndex = value;
        }

        public byte CellCount
        {
            get => cellCount;
            set => cellCount = value;
        }
    }

    internal class UnsignedLongProperty : DH
    {
        /// <summary>
        /// Minimum allowed value for this property.
        /// </summary>
        private ulong minValue;

        /// <summary>
        /// Maximum allowed value for this property.
        /// </summary>
        private ulong maxValue;

        /// <summary>
        /// Values allowed besides the range.
        /// </summary>
        private List<ulong> exceptionalValues;

        /// <summary>
        /// The initial value is clamped against the range before the base constructor stores it;
        /// ExceptionalValues is still unset here, so no exceptional value can pass at construction.
        /// </summary>
        public UnsignedLongProperty(EH container, string name, DH.YH origin, TBP.EBP readLevel, TBP.EBP writeLevel, ulong value, ulong minValue, ulong maxValue, DH.TH type, uint address, bool isReadOnly, Dictionary<string, object> metadata = null) : base(container, name, origin, readLevel, writeLevel, L<ulong>(value, minValue, maxValue, null), type, address, isReadOnly, metadata)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// public constructor for deserializing
        /// </summary>
        public UnsignedLongProperty(string name, ulong value, TH type, uint address, bool isReadOnly, Dictionary<string, object> metadata = null) : base(null, name, YH.P, TBP.EBP.P, TBP.EBP.P, value, type, address, isReadOnly, metadata)
        {
            // A deserialized property accepts the full ulong range; the value is re-read and
            // reassigned through the clamp.
            MinValue = 0;
            MaxValue = ulong.MaxValue;
            Value = L<ulong>(Value, MinValue, MaxValue, null);
        }

        /// <summary>
        /// Minimum allowed value for this property.
        /// </summary>
        public ulong MinValue
        {
            get => minValue;
            private set => minValue = value;
        }

        /// <summary>
        /// Maximum allowed value for this property.
        /// </summary>
        public ulong MaxValue
        {
            get => maxValue;
            private set => maxValue = value;
        }

        public List<ulong> ExceptionalValues
        {
            get => exceptionalValues;
            set => exceptionalValues = value;
        }

        public ulong Value
        {
            get => Convert.ToUInt64(base.T);
            // Every write goes through the clamp, so Value stays inside MinValue..MaxValue unless
            // it is one of ExceptionalValues.
            set => base.T = L<ulong>(value, MinValue, MaxValue, ExceptionalValues);
        }

        public ulong RawValue
        {
            get => Convert.ToUInt64(base.L);
            set => base.L = L<ulong>(value, MinValue, MaxValue, ExceptionalValues);
        }

        /// <summary>
        /// The bounds may come in either order; SetRange(10, 2) gives the range 2..10. The current
        /// value is clamped again afterwards so it stays inside the new range.
        /// </summary>
        public void SetRange(ulong first, ulong second)
        {
            MinValue = first < second ? first : second;
            MaxValue = first < second ? second : first;
            Value = L<ulong>(Value, MinValue, MaxValue, ExceptionalValues);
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

            if (GetType() != obj.GetType())
            {
                return false;
            }

            UnsignedLongProperty other = (UnsignedLongProperty)obj;

            // Only the values are compared; a BankUnsignedLongProperty never equals a plain
            // UnsignedLongProperty because the types differ.
            return Value == other.Value;
        }

        public void SetValue(ulong value, DH.YH source, bool force = false)
        {
            L(L<ulong>(value, MinValue, MaxValue, ExceptionalValues), source, force);
        }

        /// <summary>
        /// This overload takes a signed long and passes it to the base setter through the same range
        /// clamp the other overload applies; a negative value becomes MinValue.
        /// </summary>
        public void SetValue(long value, bool force = false)
        {
            DH.YH source = base.L;
            SetValue(value < 0 ? MinValue : (ulong)value, source, force);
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

            // This takes 8 bytes, the size of a ulong, read in machine byte order.
            L(bytes, 8, 0);
            byte[] data = bytes.ToArray();
            Value = BitConverter.ToUInt64(data, 0);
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

            // A property of any other type is silently ignored rather than rejected.
            UnsignedLongProperty other = property as UnsignedLongProperty;
            if (other != null)
            {
                Value = other.Value;
            }
        }
    }
}
