using System;
using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Define a "double" property with min and max capabilities
    /// </summary>
    internal sealed class DoubleProperty : Property
    {
        #region local vars
        private double _minValue;
        private double _maxValue;
        /// <summary>
        /// Passed to every Clamp call. It stays null until assigned, including throughout both
        /// constructors.
        /// </summary>
        private List<double> _exceptionalValues;
        /// <summary>
        /// Tolerance used by ActiveChangeDetector; each constructor overwrites it with its own
        /// argument.
        /// </summary>
        public double equalValue = 0.00001;
        #endregion

        #region constructors
        // The full constructor used when it's necessary to change the assumption with defaults values.
        public DoubleProperty(
            IDaliDevice device,
            string propName,
            Property.Quality propValAssum,
            PropertyTableSequence.PropIdIcdSpecEnum propIdIcdSpecGetter,
            PropertyTableSequence.PropIdIcdSpecEnum propIdIcdSpecSetter,
            double name,
            double minValue,
            double maxValue,
            DaliPropertyUpdateFrequency priority,
            uint devAddress,
            bool transient,
            Dictionary<string, object> engineParameters = null,
            double equalValue = 0.00001) : base(device, propName, propValAssum, propIdIcdSpecGetter, propIdIcdSpecSetter, (object)Property.Clamp<double>(name, minValue, maxValue, null), priority, devAddress, transient, engineParameters)
        {
            // The base receives a value already clamped with the arguments and no exceptional
            // values, because the bounds are stored only after the base call.
            this.equalValue = equalValue;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        // The simple constructor.
        public DoubleProperty(
            string id,
            double name,
            DaliPropertyUpdateFrequency priority,
            uint devAddress,
            bool transient,
            Dictionary<string, object> engineParameters = null,
            double equalValue = 0.00001)
            : base(null, id, Property.Quality.None, PropertyTableSequence.PropIdIcdSpecEnum.NotApplicable, PropertyTableSequence.PropIdIcdSpecEnum.NotApplicable, (object)name, priority, devAddress, transient, engineParameters)
        {
            this.equalValue = equalValue;
            // The full double range bounds the value, which is then written again through Wvalue
            // so it passes through the same Clamp path as later writes.
            this.MinValue = double.MinValue;
            this.MaxValue = double.MaxValue;
            this.Wvalue = Property.Clamp<double>(name, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }
        #endregion

        #region public props
        public double MinValue
        {
            get
            {
                return this._minValue;
            }

            private set
            {
                this._minValue = value;
            }
        }

        public double MaxValue
        {
            get
            {
                return this._maxValue;
            }

            private set
            {
                this._maxValue = value;
            }
        }

        public double Wvalue
        {
            get
            {
                // A null base Value converts to 0.
                return Convert.ToDouble(base.Value);
            }

            set
            {
                this.Value = (object)Property.Clamp<double>(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
            }
        }

        public double Svalue
        {
            get
            {
                return Convert.ToDouble(base.RawValue);
            }

            set
            {
                this.RawValue = (object)Property.Clamp<double>(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
            }
        }

        public List<double> ExceptionalValues
        {
            get
            {
                return this._exceptionalValues;
            }

            set
            {
                this._exceptionalValues = value;
            }
        }
        #endregion

        #region public methods
        public void CheckAndSetMinMaxValues(double value1, double value2)
        {
            // Argument order does not matter: (10, 2) and (2, 10) both give MinValue 2 and
            // MaxValue 10. The current value is then clamped again into the new range.
            this.MinValue = value1 < value2 ? value1 : value2;
            this.MaxValue = value1 < value2 ? value2 : value1;

            this.Wvalue = Property.Clamp<double>(this.Wvalue, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        public override bool ActiveChangeDetector(object oldValue)
        {
            // Only an object of the same runtime type is compared; null or a plain boxed double
            // gives false.
            if (oldValue == null || this.GetType() != oldValue.GetType())
            {
                return false;
            }

            DoubleProperty oldProperty = (DoubleProperty)oldValue;

            // Returns true when the two values lie within tolerance. Example: with 0.00001, the
            // values 1.000001 and 1.000005 differ by 0.000004, so the result is true.
            return Math.Abs(this.Wvalue - oldProperty.Wvalue) < this.equalValue;
        }

        public void ForceValue(double value, bool forcePropUpdate = false)
        {
            // The current quality is kept while the value is forced.
            Property.Quality quality = this.QualityEvaluation;
            this.ForceValue(value, quality, forcePropUpdate);
        }

        public void ForceValue(double foreValue, Property.Quality newQuality, bool forcePropUpdate = false)
        {
            this.ForceValue((object)Property.Clamp<double>(foreValue, this.MinValue, this.MaxValue, this.ExceptionalValues), newQuality, forcePropUpdate);
        }

        public override void Discretize(List<byte> Discretized_array)
        {
        }

        public override void SetTo(Property newValue)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException(DaliObjectFactoryErrorResources.MsgNewValueNull);
            }

            // A property of another type is ignored without error.
            DoubleProperty discreteProperty = newValue as DoubleProperty;

            if (discreteProperty != null)
            {
                this.Wvalue = discreteProperty.Wvalue;
            }
        }
        #endregion
    }
}
