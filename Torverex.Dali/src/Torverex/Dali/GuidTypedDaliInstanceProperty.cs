namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a DALI instance property, of type Guid.
    /// </summary>
    internal class GuidTypedDaliInstanceProperty : DaliInstanceProperty
    {
        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidTypedDaliInstanceProperty" /> class.
        /// </summary>
        public GuidTypedDaliInstanceProperty(
            DaliInstancePropertyContainer owner, string fullName, DaliInstancePropertyValueSource sid, DaliMethodIds setValueMethodId, DaliMethodIds getValueMethodId, Guid value, DaliInstancePropertyValueReportingFrequencyType reportingFrequencyType, uint reportingFrequency, bool persistable, byte instanceIndex = 255, Dictionary<string, object> setValueMethodParams = default)
            : base(owner, fullName, sid, setValueMethodId, getValueMethodId, value, reportingFrequencyType, reportingFrequency, persistable, instanceIndex, setValueMethodParams)
        {
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public new Guid Value
        {
            get => (Guid)base.Value;

            set => base.Value = value;
        }

        /// <summary>
        /// Gets or sets the stored value of the property.
        /// </summary>
        public new Guid StoredValue
        {
            get => (Guid)base.StoredValue;

            set => base.StoredValue = value;
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Determines whether the specified object holds a value equal to the value of this instance.
        /// </summary>
        public override bool ValueEquals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            return this.Value == ((GuidTypedDaliInstanceProperty)obj).Value;
        }

        /// <summary>
        /// Updates the property value from the 16 bytes read from the device.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="valueAsByteList"/> is null.</exception>
        public override void UpdateFromByteList(List<byte> valueAsByteList)
        {
            if (valueAsByteList == null)
            {
                throw new ArgumentNullException(nameof(valueAsByteList));
            }

            CheckByteArrayLength(valueAsByteList, 16, 0);

            this.SetValueAndSource(new Guid(valueAsByteList.ToArray()), DaliInstancePropertyValueSource.SourcedFromDevice, false, this.GetReportingSourceId());
        }

        /// <summary>
        /// Copies the value of a source property of the same type; other types are ignored.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
        public override void CopyCoreFrom(DaliInstanceProperty source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source is GuidTypedDaliInstanceProperty typedSource)
            {
                this.Value = typedSource.Value;
            }
        }

        #endregion
    }
}
