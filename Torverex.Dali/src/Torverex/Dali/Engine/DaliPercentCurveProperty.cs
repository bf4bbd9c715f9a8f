using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Represents a DALI percent curve property. Percent curve properties are byte-like properties but all getters and setters handle values that are 
    /// linearized by the configured DALI ballast dimming curve. When the underlying dimming curve changes the property needs to be updated manually 
    /// (<see cref="UpdateValueByCurrentDimmingCurve"/>) because it can't be detected by the property value itself.
    /// </summary>
    internal class DaliPercentCurveProperty : DaliByteProperty
    {
        /// <inheritdoc cref="DaliPercentCurveProperty"/>
        /// <param name="parent">The properties that contains this property (e.g. <see cref="DaliPowerProperties"/>).</param>
        /// <param name="id">The id of the property.</param>
        /// <param name="state">The expected state of the property.</param>
        /// <param name="setterType">The type of command sequence that should be used to write the property value.</param>
        /// <param name="getterType">The type of command selection that should be used to read the property value.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <param name="minValue">The minimum value of the property.</param>
        /// <param name="maxValue">The maximimum key value of the property.</param>
        /// <param name="priority">The update priority of the property.</param>
        /// <param name="expirationTimeRangeInMs">If no command refreesh set via <see cref="enableExternalChangeEvent"/> the cache will be refreshed after this value.</param>
        /// <param name="enableExternalChangeEvent">Only for <see cref="DaliUpdateOption.ExternalChangeNoDaliUpdateRequired"/>, if true the DALI engine will periodically poll the property value in order to evaluate a correct cache.</param>
        /// <param name="instanceNo">The instance number of the property (255 => broadcast / all). Instance 254 is an invalid DALI address, this is used as an indicator in combination with <see cref="Params"/>.</param>
        /// <param name="params">Special params that are used for changing instance number and unsupported properties flag.</param>
        /// <param name="compareTolerance">The tolerance value used for compare the given percent value.</param>
        public DaliPercentCurveProperty(DaliBaseProperties parent, string id, ValueState state, DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType, byte value, byte minValue, byte maxValue, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null, double compareTolerance = 0.00001) :
            base(parent, id, state, setterType, getterType, value, minValue, maxValue, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            CompareTolerance = compareTolerance;
            // The mask flag is on only when the byte range reaches 255, and it is passed to every
            // conversion in both directions so that they stay consistent.
            _supportMask = maxValue >= 255;
            // PercentValue starts from the byte value through the curve. Since the backing field
            // starts at zero, a byte that maps to zero percent is caught by the tolerance check,
            // and Value is left as it was.
            PercentValue = DaliGeneric.ConvertArcByteToPercent(GetCurrentDimmingCurve(), Value, _supportMask);
        }

        /// <inheritdoc cref="DaliPercentCurveProperty"/>
        /// <param name="id">The id of the property.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <param name="priority">The update priority of the property.</param>
        /// <param name="expirationTimeRangeInMs">If no command refreesh set via <see cref="enableExternalChangeEvent"/> the cache will be refreshed after this value.</param>
        /// <param name="enableExternalChangeEvent">Only for <see cref="DaliUpdateOption.ExternalChangeNoDaliUpdateRequired"/>, if true the DALI engine will periodically poll the property value in order to evaluate a correct cache.</param>
        /// <param name="instanceNo">The instance number of the property (255 => broadcast / all). Instance 254 is an invalid DALI address, this is used as an indicator in combination with <see cref="Params"/>.</param>
        /// <param name="params">Special params that are used for changing instance number and unsupported properties flag.</param>
        /// <param name="compareTolerance">The tolerance value used for compare the given percent value.</param>
        public DaliPercentCurveProperty(string id, byte value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo = 255, Dictionary<string, object> @params = null, double compareTolerance = 0.00001) :
            base(id, value, priority, expirationTimeRangeInMs, enableExternalChangeEvent, instanceNo, @params)
        {
            CompareTolerance = compareTolerance;
            // This constructor takes no limits, so the flag comes from the MaxValue that the base
            // constructor has already set.
            _supportMask = MaxValue >= 255;
            PercentValue = DaliGeneric.ConvertArcByteToPercent(GetCurrentDimmingCurve(), Value, _supportMask);
        }

        /// <summary>
        /// Gets or sets the percent based value of a finer resolution property. Due to rounding the real property value may be different from the property value set by CommandBuffer.SetValue(propertId, value).
        /// </summary>
        public double PercentValue
        {
            get { return _percentValue; }
            set
            {
                // Values within CompareTolerance of the stored percent are ignored, so re-setting
                // a percent that is equal apart from rounding noise neither rewrites Value nor
                // clamps again.
                if (Math.Abs(_percentValue - value) < CompareTolerance)
                    return;

                // The unclamped percent is kept rather than one derived back from the byte, so a
                // later curve change re-converts the value that was asked for, not a rounded or
                // clamped one.
                _percentValue = value;
                var byteValue = DaliGeneric.ConvertArcPercentToByte(GetCurrentDimmingCurve(), _percentValue, _supportMask);
                // Clamping happens after the curve conversion, because MinValue and MaxValue are
                // byte limits, not percent limits.
                Value = CorrectValueByMinMax(byteValue, MinValue, MaxValue, ExceptionalValues);
            }
        }

        private readonly bool _supportMask;
        private double _percentValue;

        public double CompareTolerance = 0.00001;

        public DaliBallastDimmingCurveType GetCurrentDimmingCurve()
        {
            var dcd = this.Parent?.Parent as DaliConfigDevice;
            // When there is no parent chain, or the grandparent is not a DaliConfigDevice, the
            // logarithmic curve is used.
            return dcd?.CurrentDimmingCurve ?? DaliBallastDimmingCurveType.Logarithmic;
        }

        /// <summary>
        /// Call this after the device's dimming curve changes. The stored percent stays fixed while
        /// the byte value is recomputed and clamped, because a property cannot see a curve change
        /// on its own.
        /// </summary>
        public void UpdateValueByCurrentDimmingCurve()
        {
            var byteValue = DaliGeneric.ConvertArcPercentToByte(GetCurrentDimmingCurve(), _percentValue, _supportMask);
            Value = CorrectValueByMinMax(byteValue, MinValue, MaxValue, ExceptionalValues);
        }
    }
}
