namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Base of the typed properties of a DALI instance: the value, the stored copy of it, where
    /// it came from, and how it is read from and written to the device.
    /// </summary>
    internal abstract class DaliInstanceProperty : IDisposable
    {
        #region · Enums ·

        /// <summary>
        /// Where the value of a property came from.
        /// </summary>
        public enum DaliInstancePropertyValueSource
        {
            Unknown,
            Default,
            SourcedFromDevice,
            SourcedFromConfiguration
        }

        /// <summary>
        /// When a property value is reported.
        /// </summary>
        public enum DaliInstancePropertyValueReportingFrequencyType
        {
            Never,
            OnConnect,
            OnChange,
            Periodic
        }

        #endregion

        #region · Private fields ·

        private readonly DaliInstancePropertyContainer owner;
        private object value;
        private object storedValue;
        private DaliInstancePropertyValueSource source;
        private Guid reportingSourceId;
        private bool isDisposed;

        #endregion

        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="DaliInstanceProperty"/> class and registers it
        /// with its owner container, when one is given.
        /// </summary>
        protected DaliInstanceProperty(
            DaliInstancePropertyContainer owner, string fullName, DaliInstancePropertyValueSource sid, DaliMethodIds setValueMethodId, DaliMethodIds getValueMethodId, object value, DaliInstancePropertyValueReportingFrequencyType reportingFrequencyType, uint reportingFrequency, bool persistable, byte instanceIndex = 255, Dictionary<string, object> setValueMethodParams = default)
        {
            this.owner = owner;
            this.FullName = fullName;
            this.source = sid;
            this.SetValueMethodId = setValueMethodId;
            this.GetValueMethodId = getValueMethodId;
            this.value = value;
            this.storedValue = value;
            this.ReportingFrequencyType = reportingFrequencyType;
            this.ReportingFrequency = reportingFrequency;
            this.Persistable = persistable;
            this.InstanceIndex = instanceIndex;
            this.SetValueMethodParams = setValueMethodParams;

            this.owner?.Add(this);
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the full name; with the instance index it identifies the property in its container.
        /// </summary>
        public string FullName { get; }

        /// <summary>
        /// Gets the index of the hosting instance (255: none).
        /// </summary>
        public byte InstanceIndex { get; }

        public DaliMethodIds SetValueMethodId { get; }

        public DaliMethodIds GetValueMethodId { get; }

        public Dictionary<string, object> SetValueMethodParams { get; }

        public DaliInstancePropertyValueReportingFrequencyType ReportingFrequencyType { get; }

        public uint ReportingFrequency { get; }

        public bool Persistable { get; }

        /// <summary>
        /// Gets whether a change waits to be persisted; only persistable properties are tracked.
        /// </summary>
        public bool IsChangedForPersistence { get; set; }

        /// <summary>
        /// Gets where the current value came from.
        /// </summary>
        public DaliInstancePropertyValueSource Source
        {
            get => this.source;
        }

        /// <summary>
        /// Gets or sets the value, held as an object; the typed properties convert it.
        /// </summary>
        public object Value
        {
            get => this.value;

            set => this.SetValueAndSource(value, this.source);
        }

        /// <summary>
        /// Gets or sets the stored (persisted) copy of the value.
        /// </summary>
        public object StoredValue
        {
            get => this.storedValue;

            set => this.storedValue = value;
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Sets the value and its source. A persistable property is marked changed when the value
        /// differs, or when asked to track a change of the same value.
        /// </summary>
        public void SetValueAndSource(object value, DaliInstancePropertyValueSource sid, bool trackChangeForPersistenceIfSameValue = default, Guid reportingSourceId = default)
        {
            bool changed = !Equals(this.value, value);

            this.value = value;
            this.source = sid;
            this.reportingSourceId = reportingSourceId;

            if (this.Persistable && (changed || trackChangeForPersistenceIfSameValue))
            {
                this.IsChangedForPersistence = true;
            }
        }

        /// <summary>
        /// Gets the id of the source that reported the current value (Guid.Empty: none).
        /// </summary>
        public Guid GetReportingSourceId()
        {
            return this.reportingSourceId;
        }

        /// <summary>
        /// Determines whether the specified object holds a value equal to the value of this instance.
        /// </summary>
        public abstract bool ValueEquals(object obj);

        /// <summary>
        /// Updates the value from the bytes read from the device.
        /// </summary>
        public abstract void UpdateFromByteList(List<byte> valueAsByteList);

        /// <summary>
        /// Copies the core values of the source property into this one.
        /// </summary>
        public abstract void CopyCoreFrom(DaliInstanceProperty source);

        /// <summary>
        /// Removes the property from its container; later calls do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;
            this.owner?.Remove(this);
        }

        #endregion
    }
}
