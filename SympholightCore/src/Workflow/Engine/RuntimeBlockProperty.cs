using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Workflow;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// A property of a runtime block, created from its descriptor; its value comes from the
    /// design-time property or from the owning block.
    /// </summary>
    public abstract class RuntimeBlockProperty : IRuntimeBlockProperty
    {
        #region Private fields

        private string _prefix = string.Empty;
        private string _postfix = string.Empty;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeBlockProperty"/> class.
        /// </summary>
        /// <param name="owner">The owning runtime block.</param>
        /// <param name="descriptor">The descriptor of the property.</param>
        protected RuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor descriptor)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            DisplayName = descriptor.DisplayName;
        }

        #endregion Constructors

        #region Public properties

        public RuntimeBlock Owner { get; }

        public BlockPropertyDescriptor Descriptor { get; }

        public string Identifier => Descriptor.Identifier;

        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the data type of the property.
        /// </summary>
        public IBlockDataType Type => Descriptor.Type;

        /// <summary>
        /// Gets the current value, boxed.
        /// </summary>
        public object Value => GetBoxedValue();

        public string Prefix
        {
            get => _prefix;
            set
            {
                var oldValue = _prefix;
                if (oldValue == value) return;
                _prefix = value;
                PrefixChanged?.Invoke(this, new ValueEventArgs<string>(value));
            }
        }

        public string Postfix
        {
            get => _postfix;
            set
            {
                var oldValue = _postfix;
                if (oldValue == value) return;
                _postfix = value;
                PostfixChanged?.Invoke(this, new ValueEventArgs<string>(value));
            }
        }

        #endregion Public properties

        #region Events

        /// <summary>
        /// Raised with the new value whenever the value changes.
        /// </summary>
        public event EventHandler<ValueEventArgs<object>> PropertyChanged;

        public event EventHandler<ValueEventArgs<string>> PrefixChanged;

        public event EventHandler<ValueEventArgs<string>> PostfixChanged;

        #endregion Events

        #region Public methods

        /// <summary>
        /// Sets the value from any convertible value, as a block does at runtime.
        /// </summary>
        /// <returns><c>true</c> if the value could be converted and was set.</returns>
        public abstract bool SetValue(object value);

        /// <summary>
        /// Gets the current value, boxed.
        /// </summary>
        public object GetValue()
        {
            return GetBoxedValue();
        }

        /// <summary>
        /// Reads the value for a run of the block; a property always has its value.
        /// </summary>
        /// <returns><c>true</c>: the value is always available.</returns>
        public bool GetValue(RuntimeBlockProperty caller, out object value, out List<RuntimeBlock> waitingForBlocks)
        {
            waitingForBlocks = null;
            value = GetBoxedValue();
            return true;
        }

        /// <summary>
        /// Takes the value of the design-time property.
        /// </summary>
        public void UpdatePropertyFromDesignTime(IDesignTimeBlockProperty source)
        {
            ((IBlockDataTypeInternal)Descriptor.Type).AssignDesignTimePropertyValueToRuntime(source, this, null);
        }

        /// <summary>
        /// Destroys the property together with its block.
        /// </summary>
        public void Destroy()
        {
            OnDestroy();
        }

        public override string ToString()
        {
            return Identifier;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Gets the current value, boxed.
        /// </summary>
        protected abstract object GetBoxedValue();

        /// <summary>
        /// Called when the property is destroyed; releases what it holds.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Raises the change events of the property and of its block.
        /// </summary>
        protected void OnValueChanged()
        {
            PropertyChanged?.Invoke(this, new ValueEventArgs<object>(Value));
            Owner.FirePropertyChanged(this);
        }

        #endregion Protected methods
    }

    /// <summary>
    /// A runtime property with a typed value.
    /// </summary>
    /// <typeparam name="TRuntimeValueType">The runtime value type.</typeparam>
    public abstract class RuntimeBlockProperty<TRuntimeValueType> : RuntimeBlockProperty
    {
        private TRuntimeValueType _value;

        protected RuntimeBlockProperty(RuntimeBlock owner, BlockPropertyDescriptor propertyDescriptor, TRuntimeValueType initialValue)
            : base(owner, propertyDescriptor)
        {
            _value = initialValue;
        }

        /// <summary>
        /// Gets or sets the current value; a change raises the change events.
        /// </summary>
        public new virtual TRuntimeValueType Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                {
                    return;
                }
                _value = value;
                OnValueChanged();
            }
        }

        public override bool SetValue(object value)
        {
            var dataType = Descriptor.Type;
            if (value != null && !(value is TRuntimeValueType) && !dataType.CanConvertRuntime(value.GetType()))
            {
                return false;
            }
            UpdatePropertyFromOwner(null, value == null ? default(TRuntimeValueType) : (TRuntimeValueType)dataType.ConvertRuntime(value));
            return true;
        }

        /// <summary>
        /// Sets the value on behalf of the owning block or the engine and raises the change events
        /// if it changed.
        /// </summary>
        /// <param name="securityToken">The token of the caller.</param>
        /// <param name="value">The new value.</param>
        public void UpdatePropertyFromOwner(object securityToken, TRuntimeValueType value)
        {
            Value = value;
        }

        protected override object GetBoxedValue() => _value;
    }
}
