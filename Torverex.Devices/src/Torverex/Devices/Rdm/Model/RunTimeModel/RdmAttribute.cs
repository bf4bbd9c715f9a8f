using System;
using System.Collections.Generic;
using System.Threading;
using A;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    /// Extends the abstract <see cref="RdmAttributeBase"/> class by allowing to store, access and modify their value locally.
    /// </summary>
    /// <typeparam name="TValueType">Type of value stored inside this attribut.</typeparam>
    public abstract class RdmAttribute<TValueType> : RdmAttributeBase
    {
        /// <summary>
        /// This lock guards the current and previous value inside this class. ValueState in the
        /// base class uses the base lock of the same name.
        /// </summary>
        private readonly object _valueLock;
        private TValueType _currentValue;
        private TValueType _previousValue;

        private bool _isDisposed;

        /// <summary>
        /// Creates a new rdm attribute.
        /// </summary>
        /// <param name="identifier">Distinctive identifier which uniquely identifies an attribute inside the model.</param>
        /// <param name="model">Instance of <see cref="IRdmRunTimeModel"/> in which this element lies.</param>
        /// <param name="parent">Parent instance which is being part of the containing model.</param>
        /// <param name="currentValue">Value stored within this attribute.</param>
        /// <param name="lastChange">Timestamp the element got changed the last time.</param>
        /// <param name="hiddenElement">Indicates whether this model element should be hidden from visualization or not.</param>
        /// <param name="linkedAttributes">List of attributes this attribute is linked to. This is used to store writable RDM parameters and read-only parameters together.</param>
        internal RdmAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, TValueType currentValue, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttribute<TValueType>> linkedAttributes = null)
            : base(identifier, model, parent, lastChange, hiddenElement, linkedAttributes)
        {
            _valueLock = new object();
            _currentValue = currentValue;
            // Previous and current start out equal, so a revert before any change does nothing.
            _previousValue = currentValue;
        }

        /// <summary>
        /// Frees resources associated with this object.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public override void Dispose() { Dispose(true); }
        
        /// <summary>
        /// Dispose resources associated with this object.
        /// </summary>
        /// <param name="isDisposing">Flag indicating explicit call.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Gets or sets the current value stored together with this attribute.
        /// </summary>
        public TValueType Value
        {
            get { lock (_valueLock) { return _currentValue; } }
            set { SetValue(value); }
        }

        /// <summary>
        /// Returns a read only collection of all RDM attributes this RDM attribute is linked to.
        /// </summary>
        public new System.Collections.ObjectModel.ReadOnlyCollection<RdmAttribute<TValueType>> LinkedAttributes
        {
            get
            {
                // This is a typed view of the base links; linked attributes of any other value
                // type are skipped.
                var attributes = new List<RdmAttribute<TValueType>>(base.LinkedAttributes.Count);

                lock (_linkedAttributesLock)
                {
                    foreach (var element in base.LinkedAttributes)
                    {
                        var attribute = element as RdmAttribute<TValueType>;
                        if (attribute != null)
                        {
                            attributes.Add(attribute);
                        }
                    }
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<RdmAttribute<TValueType>>(attributes);
            }
        }

        /// <summary>
        /// Returns the type of the attributes values.
        /// </summary>
        public sealed override Type GetValueType()
        {
            return typeof(TValueType);
        }

        /// <summary>
        /// Returns the current value of the attribute.
        /// </summary>
        public override object GetCurrentValue()
        {
            return Value;
        }

        /// <summary>
        /// Saves a new attribute value to this attribute.
        /// </summary>
        /// <param name="value">New value of the attribute.</param>
        /// <param name="forceUpdate">Flag indicating whether this attribute should get its value set forcefully.</param>
        protected void SetValue(TValueType value, bool forceUpdate = false)
        {
            bool isUpdated = false;
            // The previous value is read before the lock and reported as the old value in the
            // change notification.
            TValueType oldValue = _previousValue;
            lock (_valueLock)
            {
                // A value equal to the current one is ignored unless forceUpdate is set.
                if (!EqualityComparer<TValueType>.Default.Equals(_currentValue, value) || forceUpdate)
                {
                    _previousValue = _currentValue;
                    _currentValue = value;
                    isUpdated = true;
                    // A value set locally stays Unconfirmed until the device confirms it.
                    ValueState = RdmValueState.Unconfirmed;
                }
            }

            // The model is notified outside the lock, with isConfirmed set to false.
            if (isUpdated)
            {
                ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeChanged(this, oldValue, value, false);
            }
        }

        /// <summary>
        /// Pushes a confirmed value to every linked attribute. Links go both ways, and the
        /// equal-value check in Confirm stops the propagation from bouncing back.
        /// </summary>
        protected virtual void OnValueChanged(TValueType newValue)
        {
            // update values of all linked attributes
            lock (_linkedAttributesLock)
            {
                foreach (var attribute in LinkedAttributes)
                {
                    attribute?.Confirm(newValue);
                }
            }
        }

        protected override void OnAttributeConfirmed()
        {
            // Runs when the state changes to Confirmed, so linked attributes receive the current
            // value.
            OnValueChanged(_currentValue);
        }

        /// <summary>
        /// Stores a value coming from the device and always marks the attribute Confirmed. The
        /// previous value moves forward only when the value actually changed.
        /// </summary>
        internal void Confirm(TValueType value)
        {
            var hasChanged = false;
            lock (_valueLock)
            {
                if (!EqualityComparer<TValueType>.Default.Equals(_currentValue, value))
                {
                    _currentValue = value;
                    hasChanged = true;
                    OnValueChanged(value);
                }
            }

            // Setting the state to Confirmed raises confirmation handling only when the state was
            // not already Confirmed.
            ValueState = RdmValueState.Confirmed;

            if (hasChanged)
            {
                ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeChanged(this, _previousValue, value, true);
                _previousValue = value;
            }
        }

        /// <summary>
        /// Restores the previous value as a confirmed value. The lock is released before Confirm,
        /// which takes the lock again.
        /// </summary>
        internal override void RevertValue()
        {
            Monitor.Enter(_valueLock);
            if (!EqualityComparer<TValueType>.Default.Equals(_previousValue, _currentValue))
            {
                Monitor.Exit(_valueLock);
                Confirm(_previousValue);
            }
            else
            {
                Monitor.Exit(_valueLock);
            }
        }

        /// <summary>
        /// Returns false when the value types differ, which makes RdmElement replace the attribute
        /// instead of updating it.
        /// </summary>
        internal override bool UpdateFromAttribute(RdmAttributeBase srcAttribute)
        {
            var updateAttribute = srcAttribute as RdmAttribute<TValueType>;

            if (updateAttribute == null)
            {
                return false;
            }
            else
            {
                Confirm(updateAttribute.Value);
                return true;
            }
        }
    }
}
