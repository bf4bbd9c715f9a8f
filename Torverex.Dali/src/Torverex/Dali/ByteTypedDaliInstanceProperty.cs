namespace Torverex.Dali
{
    using System.Collections.Generic;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a DALI instance property, of type Byte.
    /// </summary>
    internal class ByteTypedDaliInstanceProperty : DaliInstanceProperty
    {
        #region · Private fields ·

        private byte minValue;
        private byte maxValue;
        private List<byte> exceptionalValues;

        #endregion

        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteTypedDaliInstanceProperty" /> class; the value is clamped to
        /// minValue..maxValue.
        /// </summary>
        public ByteTypedDaliInstanceProperty(
            DaliInstancePropertyContainer owner, string fullName, DaliInstancePropertyValueSource sid, DaliMethodIds setValueMethodId, DaliMethodIds getValueMethodId, byte value, byte minValue, byte maxValue, DaliInstancePropertyValueReportingFrequencyType reportingFrequencyType, uint reportingFrequency, bool persistable, byte instanceIndex = 255, Dictionary<string, object> setValueMethodParams = default)
            : base(
                  owner,
                  fullName,
                  sid,
                  setValueMethodId,
                  getValueMethodId,
                  ValidateValue(value, minValue, maxValue, default),
                  reportingFrequencyType,
                  reportingFrequency,
                  persistable,
                  instanceIndex,
                  setValueMethodParams)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the minimum value that this property can get or be set to.
        /// </summary>
        public byte MinValue
        {
            get => this.minValue;

            private set => this.minValue = value;
        }

        /// <summary>
        /// Gets the maximum value that this property can get or be set to.
        /// </summary>
        public byte MaxValue
        {
            get => this.maxValue;

            private set => this.maxValue = value;
        }

        /// <summary>
        /// Optional values accepted outside the range; null means none.
        /// </summary>
        public List<byte> ExceptionalValues
        {
            get => this.exceptionalValues;

            set => this.exceptionalValues = value;
        }

        /// <summary>
        /// Gets or sets the value of the property; writes are clamped to the range.
        /// </summary>
        public new byte Value
        {
            get => System.Convert.ToByte(base.Value);

            set => base.Value = ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        /// <summary>
        /// Gets or sets the stored value of the property; writes are clamped to the range.
        /// </summary>
        public new byte StoredValue
        {
            get => System.Convert.ToByte(base.StoredValue);

            set => base.StoredValue = ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Sets the minimum and maximum values, given in either order, and re-validates the value.
        /// </summary>
        public void SetMinMax(byte minValue, byte maxValue)
        {
            this.MinValue = minValue < maxValue ? minValue : maxValue;
            this.MaxValue = minValue < maxValue ? maxValue : minValue;

            this.Value = ValidateValue(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        /// <summary>
        /// Determines whether the specified object holds a value equal to the value of this instance.
        /// </summary>
        public override bool ValueEquals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            return this.Value == ((ByteTypedDaliInstanceProperty)obj).Value;
        }

        /// <summary>
        /// Sets the value of the property and the source.
        /// </summary>
        public void SetValueAndSource(byte value, DaliInstancePropertyValueSource sid, bool trackChangeForPersistenceIfSameValue = default, System.Guid reportingSourceId = default)
        {
            this.SetValueAndSource((object)ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues), sid, trackChangeForPersistenceIfSameValue, reportingSourceId);
        }

        /// <summary>
        /// Updates the property value from the 1 byte(s) read from the device.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="valueAsByteList"/> is null.</exception>
        public override void UpdateFromByteList(List<byte> valueAsByteList)
        {
            if (valueAsByteList == null)
            {
                throw new System.ArgumentNullException(nameof(valueAsByteList));
            }

            CheckByteArrayLength(valueAsByteList, 1, 0);

            this.SetValueAndSource(valueAsByteList[0], DaliInstancePropertyValueSource.SourcedFromDevice, false, this.GetReportingSourceId());
        }

        /// <summary>
        /// Copies the value of a source property of the same type; other types are ignored.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
        public override void CopyCoreFrom(DaliInstanceProperty source)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            if (source is ByteTypedDaliInstanceProperty typedSource)
            {
                this.Value = typedSource.Value;
            }
        }

        #endregion
    }
}
