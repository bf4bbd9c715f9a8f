/*
 * Value types for device properties. GamutTriangle is a mutable set of five doubles (red, green,
 * blue, auxiliary, intensity); its static helpers write component-wise results into a
 * caller-supplied object. UintTypeDevicePropObj keeps its value as a string in base storage P and
 * offers a byte view whose writes pass through L with MinValue, MaxValue and ExceptionalValues.
 * UlongTypeDevicePropObj adds bank index, cell index, cell count and byte order fields, which
 * DaliItem sets to place values in a buffer.
 */
using System;
using System.Collections.Generic;
using A;

namespace Torverex.Dali
{
    #region DaliItemDevicePropsObjs

    #region Helpers

    /// <summary>
    ///     Class for gamut triangle
    /// </summary>
    internal sealed class GamutTriangle
    {
        public enum EnumColorPoint
        {
            CP1 = 0,
            CP2 = 1,
            CP3 = 2
        }

        /// <summary>
        /// Copies all five components, so value must not be null.
        /// </summary>
        public GamutTriangle(GamutTriangle value)
        {
            this.CopyFromRightSide(value);
        }

        public GamutTriangle()
        {
            cp_red = 0.0;
            cp_green = 0.0;
            cp_blue = 0.0;
            cp_auxiliary = 0.0;
            cp_intensity = 0.0;
        }

        #region Public_Auxiliary_Methods

        /// <summary>
        /// Recomputed on every read from red, green and blue only; auxiliary and cp_intensity play
        /// no part.
        /// </summary>
        public double TriangleIntensity
        {
            get { return DaliGeneric.K(cp_red, cp_green, cp_blue); }
        }

        /// <summary>
        /// Copies field by field; the two objects stay independent afterwards because the fields
        /// are doubles.
        /// </summary>
        public void CopyFromRightSide(GamutTriangle value)
        {
            cp_red = value.cp_red;
            cp_green = value.cp_green;
            cp_blue = value.cp_blue;
            cp_auxiliary = value.cp_auxiliary;
            cp_intensity = value.cp_intensity;
        }

        /// <summary>
        /// Each component is read before it is written, so result may be left or right itself, e.g.
        /// (1,2,3,0,0.5) + (1,1,1,0,0.5) stores (2,3,4,0,1).
        /// </summary>
        public static void Add(GamutTriangle result, GamutTriangle left, GamutTriangle right)
        {
            result.cp_red = left.cp_red + right.cp_red;
            result.cp_green = left.cp_green + right.cp_green;
            result.cp_blue = left.cp_blue + right.cp_blue;
            result.cp_auxiliary = left.cp_auxiliary + right.cp_auxiliary;
            result.cp_intensity = left.cp_intensity + right.cp_intensity;
        }

        /// <summary>
        /// Left minus right per component, e.g. red 0.8 - 0.3 gives 0.5; as with Add, result may
        /// alias either operand.
        /// </summary>
        public static void Substract(GamutTriangle result, GamutTriangle left, GamutTriangle right)
        {
            result.cp_red = left.cp_red - right.cp_red;
            result.cp_green = left.cp_green - right.cp_green;
            result.cp_blue = left.cp_blue - right.cp_blue;
            result.cp_auxiliary = left.cp_auxiliary - right.cp_auxiliary;
            result.cp_intensity = left.cp_intensity - right.cp_intensity;
        }

        public void SetAuxiliary(double value)
        {
            cp_auxiliary = value;
        }

        public void SetColorPoint(double red, double green, double blue)
        {
            cp_red = red;
            cp_green = green;
            cp_blue = blue;
        }

        public void SetIntensity(double value)
        {
            cp_intensity = value;
        }

        public void SetIntensityAndAuxiliary(double intensity, double auxiliary)
        {
            cp_intensity = intensity;
            cp_auxiliary = auxiliary;
        }

        /// <summary>
        /// zoom is used both as a conversion input and as the stored intensity; auxiliary keeps its
        /// earlier value.
        /// </summary>
        public void HslToXyzi(double xc, double yc, double zoom)
        {
            DaliGeneric.HslToRgb(xc, yc, zoom, out double r, out double g, out double b);
            this.SetColorPoint(r, g, b);
            this.SetIntensity(zoom);
        }
        /// <summary>
        /// Min is checked first, so when min exceeds max a low value returns min. NaN returns min,
        /// because double.CompareTo ranks NaN below every number. For example, Limit(1.2, 0, 1) is
        /// 1 and Limit(-0.1, 0, 1) is 0.
        /// </summary>
        public static double Limit(double value, double min, double max)
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        /// <summary>
        /// Leaves the object in the same state as the parameterless constructor.
        /// </summary>
        public void Clear()
        {
            cp_red = 0.0;
            cp_green = 0.0;
            cp_blue = 0.0;
            cp_auxiliary = 0.0;
            cp_intensity = 0.0;
        }

        #endregion
        /// <summary>
        /// Public fields, written directly by the setters and by the static Add and Substract.
        /// </summary>
        public double cp_red;
        public double cp_green;       
        public double cp_blue;
        public double cp_auxiliary;
        public double cp_intensity;
    }

    #endregion

    internal sealed class UintTypeDevicePropObj : LH
    {
        /// <summary>
        /// Readonly bounds set only by the constructors: 0 and 0 for the endpoint constructor, 0
        /// and 0xFF for the key constructor.
        /// </summary>
        private readonly byte _min;
        private readonly byte _max;
        private List<byte> __exceptionalValues;
        
        public UintTypeDevicePropObj
            (TH endpoint, string value, LH.QH propertyType
            , UX.EX getterDaliCommandSequenceType, UX.EX setterDaliCommandSequenceType, string initialValue
                , LH.XH propertyCommunicationPriorityType, uint readablePeriodMs
                , bool isClearInstancesRequired, byte remoteModuleNumber = 255, Dictionary<string, object> additionalValues = null)
            : base(endpoint, value, propertyType, getterDaliCommandSequenceType
                , setterDaliCommandSequenceType, initialValue
                , propertyCommunicationPriorityType, readablePeriodMs, isClearInstancesRequired, remoteModuleNumber, additionalValues)
        {
            _min = 0;
            _max = 0;
        }
        /// <summary>
        /// Builds a property with no endpoint, state K and no command sequences, then stores
        /// initalValue through Value after the base has run.
        /// </summary>
        public UintTypeDevicePropObj
            (string key, string initalValue, LH.XH propertyCommunicationPriorityType, uint readablePeriodMs
            , bool isClearInstancesRequired, byte remoteModuleNumber=255, Dictionary<string, object> additionalValues = null)
            : base(null, key, LH.QH.K, UX.EX.None, UX.EX.None, initalValue, propertyCommunicationPriorityType
                , readablePeriodMs, isClearInstancesRequired, remoteModuleNumber, additionalValues)
        {
            _min = 0;
            _max = 0xFF;
            Value = initalValue;
        }
        public byte MinValue => _min;
        public byte MaxValue => _max;
        /// <summary>
        /// Reads P as a string and writes the string back as given, with no bound check on this
        /// path.
        /// </summary>
        public string Value
        {
            get { return Convert.ToString(P); }
            set { P = value; }
        }
        /// <summary>
        /// The getter uses Convert.ToByte, which throws OverflowException for a stored number above
        /// 255 and FormatException for non-numeric text. The setter passes the value through L with
        /// MinValue, MaxValue and ExceptionalValues.
        /// </summary>
        public new byte GetValue
        {
            get { return Convert.ToByte(base.GetValue); }
            set { base.GetValue = L<byte>(value, MinValue, MaxValue, ExceptionalValues); }
        }
        /// <summary>
        /// Null until a caller assigns a list.
        /// </summary>
        public List<byte> ExceptionalValues
        {
            get { return __exceptionalValues; }
            set { __exceptionalValues = value; }
        }
        public void SetRange(byte byRange1, byte byRange2)
        {
        }
        /// <summary>
        /// Equal only for the same runtime type and the same Value string, so "10" and "010" count
        /// as different.
        /// </summary>
        public override bool U(object obj)
        {
            if ((obj == null) || (GetType() != obj.GetType()))
                return false;
            var propObj = (UintTypeDevicePropObj) obj;
            return (Value == propObj.Value);
        }

        /// <summary>
        /// Passes the string straight to base L, without the byte bounds.
        /// </summary>
        public void SetInitialValueAndState(string value, LH.QH state, bool saveChanges = false, Guid contextNode = default(Guid))
        {
            base.L(value, state, saveChanges, contextNode);
        }
        /// <summary>
        /// Keeps the current State and changes only the value.
        /// </summary>
        public void SetInitialValue(string value, bool saveChanges = false)
        {
            LH.QH state = State;
            SetInitialValueAndState(value, state, saveChanges, default(Guid));
        }
        public override void T(List<byte> frameData)
        {
        }
        /// <summary>
        /// A null argument throws; a property of another type is ignored and leaves Value as it
        /// was.
        /// </summary>
        public override void H(LH value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            var objProp = value as UintTypeDevicePropObj;
            if (objProp != null)
                Value = objProp.Value;
        }
    }    
    
    /// <summary>
    /// The short constructor leaves bank index and cell fields at 0 and ByteOrder at its default.
    /// </summary>
    internal sealed class UlongTypeDevicePropObj : RW, FW
    {
        private byte _bankIndex;
        private byte _cellIndex;
        private byte _cellCount;
        private ByteOrder _byteOrder;
        /// <summary>
        /// Fixes remote module 255 and no additional values for the base.
        /// </summary>
        public UlongTypeDevicePropObj
            (TH endpoint, string value, LH.QH propertyType
            , UX.EX getterDaliCommandSequenceType, UX.EX setterDaliCommandSequenceType, ulong initialValue, ulong min, ulong max
            , LH.XH propertyCommunicationPriorityType, uint readablePeriodMs, byte index, byte cellIndex, byte cellCount, ByteOrder byteOrder, bool isClearInstancesRequired)
            : base(endpoint, value, propertyType, getterDaliCommandSequenceType
                , setterDaliCommandSequenceType, initialValue, min, max
                , propertyCommunicationPriorityType, readablePeriodMs, isClearInstancesRequired, 255, null)
        {
            BankIndex = index;
            CellIndex = cellIndex;
            CellCount = cellCount;
            ByteOrder = byteOrder;
        }
        public UlongTypeDevicePropObj(string value, ulong initialValue, LH.XH
            propertyCommunicationPriorityType, uint readablePeriodMs, bool isClearInstancesRequired)
            : base(value, initialValue, propertyCommunicationPriorityType, readablePeriodMs, isClearInstancesRequired, 255, null)
        {
        }

        public byte BankIndex
        {
            get { return _bankIndex; }
            set { _bankIndex = value; }
        }
        public byte CellIndex
        {
            get { return _cellIndex; }
            set { _cellIndex = value; }
        }
        public byte CellCount
        {
            get { return _cellCount; }
            set { _cellCount = value; }
        }
        public ByteOrder ByteOrder
        {
            get { return _byteOrder; }
            set { _byteOrder = value; }
        }
    }
}

#endregion
