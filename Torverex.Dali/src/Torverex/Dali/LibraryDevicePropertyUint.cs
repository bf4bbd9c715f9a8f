/*
 * A uint device property whose value lives in base storage P. Every write shown here, including
 * Value, GetValue, SetRange, SetInitialValueAndState and the first constructor, passes the value
 * through L together with the bounds and exceptional values. T decodes a four-byte frame through
 * BitConverter, and H copies the value from another property of the same type. The static helpers
 * convert between a uint and four channel bytes through DaliGeneric.
 */
using System;
using System.Collections.Generic;
using A;

namespace Torverex.Dali
{
    /// <summary>
    /// Value type of LibraryDevicePropertyUint initialized by  uint value. 
    /// </summary>
    internal sealed class LibraryDevicePropertyUint : LH
    {
        private uint _min;
        private uint _max;
        private List<uint> __exceptionalValues;
        /// <summary>
        /// The initial value goes through L before MinValue and MaxValue are assigned, so it uses
        /// the min and max arguments and no exceptional values.
        /// </summary>
        public LibraryDevicePropertyUint(TH endpoint, string value, LH.QH propertyType, UX.EX getterDaliCommandSequenceType
            , UX.EX setterDaliCommandSequenceType, uint initialValue, uint min, uint max, LH.XH propertyCommunicationPriorityType
            , uint readablePeriodMs, bool isClearInstancesRequired, byte remoteModuleNumber=255, Dictionary<string, object> additionalValues = null)
            : base(endpoint, value, propertyType, getterDaliCommandSequenceType, setterDaliCommandSequenceType
                , L<uint>(initialValue, min, max, null), propertyCommunicationPriorityType, readablePeriodMs, isClearInstancesRequired, remoteModuleNumber, additionalValues)
        {
            MinValue = min;
            MaxValue = max;
        }
        /// <summary>
        /// Bounds are assigned before Value, so the setter sees 0 to 0xffffffff rather than the
        /// zero defaults.
        /// </summary>
        public LibraryDevicePropertyUint(string key, uint initalValue, LH.XH propertyCommunicationPriorityType, uint readablePeriodMs
            , bool isClearInstancesRequired,  byte remoteModuleNumber = 255, Dictionary<string, object> additionalValues = null)
            : base(null, key, LH.QH.K, UX.EX.None, UX.EX.None, initalValue
                , propertyCommunicationPriorityType, readablePeriodMs, isClearInstancesRequired, remoteModuleNumber, additionalValues)
        {
            MinValue = 0;
            MaxValue = 0xffffffff;
            Value = initalValue;
        }
        public uint Value
        {
            get { return Convert.ToUInt32(P); }
            set
            {
                P = L<uint>(value, MinValue, MaxValue, ExceptionalValues);
            }
        }
        public uint MinValue { get { return _min; } private set { _min = value; } }
        public uint MaxValue { get { return _max; } private set { _max = value; } }
        public new uint GetValue
        {
            get { return Convert.ToUInt32(base.GetValue); }
            set { base.GetValue = L<uint>(value, MinValue, MaxValue, ExceptionalValues); }
        }
        public List<uint> ExceptionalValues
        {
            get { return __exceptionalValues; }
            set { __exceptionalValues = value; }
        }
        /// <summary>
        /// Accepts the ends in either order, e.g. SetRange(50, 10) gives MinValue 10 and MaxValue
        /// 50, and equal ends give a single value. The current Value is then passed through L
        /// against the new bounds.
        /// </summary>
        public void SetRange(uint rangfeFromEnd1, uint rangeToWithEnd2)
        {
            MinValue = (rangfeFromEnd1 < rangeToWithEnd2) ? rangfeFromEnd1 : rangeToWithEnd2;
            MaxValue = (rangfeFromEnd1 < rangeToWithEnd2) ? rangeToWithEnd2 : rangfeFromEnd1;
            Value = L<uint>(Value, MinValue, MaxValue, ExceptionalValues);
        }
        /// <summary>
        /// Equal only for the same runtime type with the same Value.
        /// </summary>
        public override bool U(object obj)
        {
            if ((obj == null) || (GetType() != obj.GetType()))
                return false;
            var last = (LibraryDevicePropertyUint) obj;
            return Value == last.Value;
        }
        public void SetInitialValueAndState(uint value, LH.QH state, bool saveChanges = false, Guid contextNode = default(Guid))
        {
            L(L<uint>(value, MinValue, MaxValue, ExceptionalValues), state, saveChanges, contextNode);
        }
        public void SetInitialValue(uint value, bool saveChanges = false)
        {
            LH.QH state = State;
            SetInitialValueAndState(value, state, saveChanges, default(Guid));
        }
        /// <summary>
        /// Null throws. L(frameData, 4, 0) runs before the read, and then the first four bytes are
        /// read as a uint in machine byte order, e.g. [0x01, 0x00, 0x00, 0x00] gives 1 on a
        /// little-endian machine. BitConverter throws if fewer than four bytes remain.
        /// </summary>
        public override void T(List<byte> frameData)
        {
            if (frameData == null)
                throw new ArgumentNullException(nameof(frameData));
            L(frameData, 4, 0);
            var result = frameData.ToArray();
            Value = BitConverter.ToUInt32(result, 0);
        }
        /// <summary>
        /// A null argument throws; a property of another type is ignored.
        /// </summary>
        public override void H(LH value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            var prop = value as LibraryDevicePropertyUint;
            if (prop != null)
                Value = prop.Value;             
        }
        /// <summary>
        /// Convert uint value to 4 bytes according to destination DALI bus byte-custom ordering.
        /// </summary>
        /// <param name="value">uint input value</param>
        /// <param name="rr">Red channel output</param>
        /// <param name="gg">Green channel output</param>
        /// <param name="bb">Blue channel output</param>
        /// <param name="ww">White channel output</param>

        public static void UintToByteRGB(uint value, out byte rr, out byte gg, out byte bb, out byte ww)
        {
            // Unpacks through DaliGeneric.UIntToRgbw; its inverse here is ByteBgrToUint, which
            // calls RgbwToUInt.
            DaliGeneric.UIntToRgbw(value, out rr, out gg, out bb, out ww);
        }

        public static void UintToByteBGR(uint value, out byte rr, out byte gg, out byte bb, out byte ww)
        {
            // Unpacks through DaliGeneric.UIntToArgb; its inverse here is ByteRgbToUint, which
            // calls ArgbToUInt, so crossing the pairs may reorder the bytes.
            DaliGeneric.UIntToArgb(value, out rr, out gg, out bb, out ww);
        }
        /// <summary>
        /// Convert 4 bytes values to unsigned integer according to destination DALI bus byte-custom ordering.
        /// </summary>
        /// <param name="rr">Red</param>
        /// <param name="gg">Green</param>
        /// <param name="bb">Blue</param>
        /// <param name="ww">White</param>
        /// <returns>Unsigned integer</returns>
        public static uint ByteRgbToUint(byte rr, byte gg, byte bb, byte ww)
        {
           // Packs through the ARGB conversion and pairs with UintToByteBGR.
           return DaliGeneric.ArgbToUInt(rr, gg, bb, ww);
        }

        public static uint ByteBgrToUint(byte rr, byte gg, byte bb, byte ww)
        {
           // Packs through the RGBW conversion and pairs with UintToByteRGB.
           return DaliGeneric.RgbwToUInt(rr, gg, bb, ww);
        }
    }
}
