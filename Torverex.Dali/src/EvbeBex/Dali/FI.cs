/*
 * Exposes a level as a percentage while the base DX holds the byte form, converting between the
 * two through the dimming curve of the grandparent NA device. The Value setter ignores changes
 * smaller than MinPercentDelta, converts the new percent to a byte and stores it in base.Value via
 * LH.L. SetLastValue repeats that write without the threshold check. Both constructors fill the
 * percent from the base byte once, at creation.
 */
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using System;
using System.Collections.Generic;

namespace EvbeBex.Dali
{
    internal sealed class FI : DX
    {
        /// <summary>
        /// True when the maximum is at least 255; both conversions receive it, so it must be set
        /// before Value is first assigned.
        /// </summary>
        private readonly bool _is8bitPercent;

        private double _percentValue;

        public FI(TH parent, string name, LH.QH descriptiveUnit, UX.EX getter, UX.EX setter,
            byte minValue, byte maxValue, byte numBits, LH.XH transmissionError, uint persistence, bool isVolatile,
            byte typeId = 255, Dictionary<string, object> exceptionValues = null, double minPercentDelta = 0.00001) :
            base(parent, name, descriptiveUnit, getter, setter, minValue, maxValue, numBits,
                 transmissionError, persistence, isVolatile, typeId, exceptionValues)
        {
            // Set before Value so the first setter call compares against the caller's threshold
            // rather than the field default.
            MinPercentDelta = minPercentDelta;
            // This test compares the maximum value with 255, as the other constructor compares MaxValue.
            _is8bitPercent = maxValue >= 255;
            Value = Torverex.Dali.DaliGeneric.ConvertArcByteToPercent(GetCurve(), base.Value, _is8bitPercent);
        }

        public FI(string name, byte numBits, LH.XH transmissionError, uint persistence, bool isVolatile,
            byte typeId = 255, Dictionary<string, object> exceptionValues = null, double minPercentDelta = 0.00001) :
            base(name, numBits, transmissionError, persistence, isVolatile, typeId, exceptionValues)
        {
            MinPercentDelta = minPercentDelta;
            _is8bitPercent = MaxValue >= 255;
            Value = Torverex.Dali.DaliGeneric.ConvertArcByteToPercent(GetCurve(), base.Value, _is8bitPercent);
        }

        public double Value
        {
            get => _percentValue;
            set
            {
                // During construction this compares against the initial 0, so a base level that
                // converts to under MinPercentDelta leaves base.Value untouched.
                if (Math.Abs(_percentValue - value) < MinPercentDelta) return;
                _percentValue = value;
                var byteRepresentation = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(GetCurve(), _percentValue, _is8bitPercent);
                base.Value = LH.L(byteRepresentation, MinValue, MaxValue, ExceptionalValues); // validate/correct the value and assign
            }
        }

        public double MinPercentDelta = 0.00001;

        public DaliBallastDimmingCurveType GetCurve()
        {
            // Falls back to the enum's default value when there is no grandparent or it is not an
            // NA.
            if (!(Parent?.Parent is NA parentDevice)) return default(DaliBallastDimmingCurveType);
            return parentDevice.DefaultDimmingCurve;
        }

        public void SetLastValue()
        {
            // Unlike the Value setter, this always rewrites base.Value, so the stored percent is
            // applied again even when it has not changed, for example after GetCurve returns a
            // different curve.
            var byteRepresentation = Torverex.Dali.DaliGeneric.ConvertArcPercentToByte(GetCurve(), _percentValue, _is8bitPercent);
            base.Value = LH.L(byteRepresentation, MinValue, MaxValue, ExceptionalValues); // validate/correct the value and assign
        }
    }
}
