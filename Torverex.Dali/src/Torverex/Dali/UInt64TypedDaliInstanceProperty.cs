namespace Torverex.Dali
{
    using System.Collections.Generic;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a DALI instance property, of type UInt64.
    /// </summary>
    internal class UInt64TypedDaliInstanceProperty : DaliInstanceProperty
    {
        #region · Private fields ·

        /// <summary>
        /// Lower bound enforced by every Value and StoredValue assignment; it is kept at or below
        /// MaxValue by SetMinMax, though the constructors store the bounds exactly as given.
        /// </summary>
        private ulong minValue;
        private ulong maxValue;
        /// <summary>
        /// Stays null until a caller assigns it, so the constructors validate against the range
        /// alone.
        /// </summary>
        private List<ulong> exceptionalValues;

        #endregion

        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt64TypedDaliInstanceProperty" /> class.
        /// </summary>
        /// <param name="owner">The owner property container.</param>
        /// <param name="fullName">The (full) name. This is also a key for identification and finding.</param>
        /// <param name="sid">The source identifier (if sourced).</param>
        /// <param name="setValueMethodId">The set value method id.</param>
        /// <param name="getValueMethodId">The get value method id.</param>
        /// <param name="value">The value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="reportingFrequency">The reporting frequency.</param>
        /// <param name="persistable">if set to true, the value is persistable.</param>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="reportingFrequencyType">Type of the reporting frequency.</param>
        /// <param name="setValueMethodParams">The set value method parameters.</param>
        public UInt64TypedDaliInstanceProperty(
            DaliInstancePropertyContainer owner, string fullName, DaliInstancePropertyValueSource sid, DaliMethodIds setValueMethodId, DaliMethodIds getValueMethodId, ulong value, ulong minValue, ulong maxValue, DaliInstancePropertyValueReportingFrequencyType reportingFrequencyType, uint reportingFrequency, bool persistable, byte instanceIndex = 255, Dictionary<string, object> setValueMethodParams = default)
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
            // The bounds are stored only after the base constructor has run, which is why the
            // value is range-checked inline in the base call instead of through the Value setter.
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt64TypedDaliInstanceProperty"/> class.
        /// </summary>
        /// <param name="fullName">The (full) name. This is also a key for identification and finding.</param>
        /// <param name="value">The value.</param>
        /// <param name="reportingFrequencyType">Type of the reporting frequency.</param>
        /// <param name="reportingFrequency">The reporting frequency.</param>
        /// <param name="persistable">if set to true, the value is persistable.</param>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="setValueMethodParams">The set value method parameters.</param>
        public UInt64TypedDaliInstanceProperty(
            string fullName, ulong value, DaliInstancePropertyValueReportingFrequencyType reportingFrequencyType, uint reportingFrequency, bool persistable, byte instanceIndex = 255, Dictionary<string, object> setValueMethodParams = default)
            : base(null, fullName, DaliInstancePropertyValueSource.Default, DaliMethodIds.None, DaliMethodIds.None, value, reportingFrequencyType, reportingFrequency, persistable, instanceIndex, setValueMethodParams)
        {
            // This overload has no range arguments, so it accepts the whole UInt64 range, 0 to
            // 18446744073709551615.
            this.MinValue = 0;
            this.MaxValue = ulong.MaxValue;

            // The base constructor stored the raw value, so it is validated again here once the
            // bounds exist.
            this.Value = ValidateValue(this.Value, this.MinValue, this.MaxValue, default);
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the minimum value that this property can get or be set to.
        /// </summary>
        public ulong MinValue
        {
            get => this.minValue;

            private set => this.minValue = value;
        }

        /// <summary>
        /// Gets the maximum value that this property can get or be set to.
        /// </summary>
        public ulong MaxValue
        {
            get => this.maxValue;

            private set => this.maxValue = value;
        }

        /// <summary>
        /// Optional list of values handed to ValidateValue alongside the range on every later
        /// assignment; null means none are given.
        /// </summary>
        public List<ulong> ExceptionalValues
        {
            get => this.exceptionalValues;

            set => this.exceptionalValues = value;
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public new ulong Value
        {
            // The base class stores the value as an object, so it is converted back to UInt64 on
            // every read.
            get => System.Convert.ToUInt64(base.Value);

            // Every write goes through the range check, so no caller can store a value outside
            // MinValue..MaxValue except as ValidateValue allows for the exceptional values.
            set => base.Value = ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        /// <summary>
        /// Gets or sets the stored value of the property, as an unsigned long integer.
        /// </summary>
        public new ulong StoredValue
        {
            // The stored value is kept as an object in the base class like Value, so it is
            // converted on read.
            get => System.Convert.ToUInt64(base.StoredValue);

            // Validated against the same bounds as Value so the stored copy cannot drift outside
            // the range.
            set => base.StoredValue = ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Sets the minimum and maximum values.
        /// </summary>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        public void SetMinMax(ulong minValue, ulong maxValue)
        {
            // Arguments may be given in either order; for example SetMinMax(50, 10) yields
            // MinValue 10 and MaxValue 50.
            this.MinValue = minValue < maxValue ? minValue : maxValue;
            this.MaxValue = minValue < maxValue ? maxValue : minValue;

            // The current value is re-validated against the new bounds, because narrowing the
            // range could otherwise leave it outside the range.
            this.Value = ValidateValue(this.Value, this.MinValue, this.MaxValue, this.ExceptionalValues);
        }

        /// <summary>
        /// Determines whether the specified object holds a value equal to the value of this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>True if the specified object is equal to this instance; otherwise false.</returns>
        public override bool ValueEquals(object obj)
        {
            // Equality requires the exact runtime type, so a derived property class never compares
            // equal to this one even with the same number.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            UInt64TypedDaliInstanceProperty other = (UInt64TypedDaliInstanceProperty)obj;

            return this.Value == other.Value;
        }

        /// <summary>
        /// Sets the value of the property and the source.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="sid">The source identifier.</param>
        /// <param name="trackChangeForPersistenceIfSameValue">if set to true, track the change for a persistence if the value has not changed.</param>
        /// <param name="reportingSourceId">The reporting source identifier.</param>
        public void SetValueAndSource(ulong value, DaliInstancePropertyValueSource sid, bool trackChangeForPersistenceIfSameValue = default, System.Guid reportingSourceId = default)
        {
            // The cast to object selects the base-class overload; without it this call would
            // resolve to this same method and recurse.
            this.SetValueAndSource((object)ValidateValue(value, this.MinValue, this.MaxValue, this.ExceptionalValues), sid, trackChangeForPersistenceIfSameValue, reportingSourceId);
        }

        /// <summary>
        /// Sets the value and the source.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="trackChangeForPersistenceIfSameValue">if set to true, track the change for a persistence if the value has not changed.</param>
        public void SetValueAndSource(long value, bool trackChangeForPersistenceIfSameValue = default)
        {
            // Keeps the current source, so only the value changes.
            DaliInstancePropertyValueSource sid = this.Source;

            // A long has no implicit conversion to ulong, so negatives map to the minimum and the
            // result goes through the validating ulong overload.
            this.SetValueAndSource(value < 0 ? this.MinValue : (ulong)value, sid, trackChangeForPersistenceIfSameValue, default);
        }

        /// <summary>
        /// Updates the property values from the byte list provided.
        /// </summary>
        /// <param name="valueAsByteList">The byte list array to interpret appropriately and update the property value from.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="valueAsByteList"/> is null.</exception>
        public override void UpdateFromByteList(List<byte> valueAsByteList)
        {
            if (valueAsByteList == null)
            {
                throw new System.ArgumentNullException(nameof(valueAsByteList));
            }

            // Ensure that the byte-list array contains the appropriate number of bytes for the data
            var dataLen = (byte)8;
            var dalPropType = (byte)0;

            CheckByteArrayLength(valueAsByteList, dataLen, dalPropType);

            // BitConverter uses the machine byte order, which on the .NET Framework platforms is
            // little-endian; for example bytes 01 00 00 00 00 00 00 00 read as 1.
            var valueBytes = valueAsByteList.ToArray();

            // Device-read values are marked as sourced from the device and still pass through
            // range validation.
            this.SetValueAndSource(System.BitConverter.ToUInt64(valueBytes, 0), DaliInstancePropertyValueSource.SourcedFromDevice, false, this.GetReportingSourceId());
        }

        /// <summary>
        /// Copies the specified source property instance's core properties into this instance, upon which this method was called.
        /// </summary>
        /// <param name="source">The source containing the property instance whose core properties to copy from.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
        public override void CopyCoreFrom(DaliInstanceProperty source)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            // A source of a different property type is ignored without error; only a matching type
            // copies its value.
            UInt64TypedDaliInstanceProperty typedSource = source as UInt64TypedDaliInstanceProperty;

            if (typedSource != null)
            {
                // Assigning through Value re-validates the copied number against this instance's
                // own bounds, which may differ from the source's.
                this.Value = typedSource.Value;
            }
        }

        #endregion
    }
}
