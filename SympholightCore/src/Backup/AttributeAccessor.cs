using Torverex.Base.Events;
using System;

namespace SympholightCore.Backup
{
    /// <summary>
    /// AttributeAccessors are to be used for attributes, which can be read and written and engines and external services. Use <see cref="GetAttribute{T}(string name)"/>
    /// and <see cref="SetAttribute{T}(string name, T value)"/> from the engine, and <see cref="IAttributeAccessor.Value"/> outside of it.
    /// </summary>
    /// <typeparam name="T">Element value type</typeparam>
    public class AttributeAccessor<T> : IAttributeAccessor<T>
    {
        private T _value;

        private bool _initialized;

        #region .ctr

        public AttributeAccessor()
        {
            Type = typeof(T);
        }

        #endregion .ctr

        #region IAttributeAccessor

        public string Name { get; set; }

        public bool IsReadonly
        {
            get; private set;
        }

        public T Value
        {
            get => _value;
            set
            {
                // No event is raised when the new value equals the current one. A null current
                // value never counts as equal, so setting null again still fires Changed.
                if (_value != null && _value.Equals(value))
                    return;
                // The old value is captured before the field is overwritten, so handlers receive
                // both values.
                var args = new AttributeChangedEventArgs<T>(
                    newValue: value,
                    oldValue: _value);
                _value = value;
                Changed?.Invoke(this, args);
            }
        }

        public Type Type { get; }

        #endregion IAttributeAccessor

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        /// <summary>
        /// Only the first call has any effect; later calls keep the name, value and read-only flag
        /// set the first time.
        /// </summary>
        public void Initialize(string name, T value, bool readOnly = false)
        {
            if (_initialized)
                return;
            Name = name;
            // Goes through the setter, so a non-default initial value raises Changed for any
            // handler that is already attached.
            Value = value;
            // IsReadonly is set after the value, so the initial assignment is never blocked by it.
            IsReadonly = readOnly;
            _initialized = true;
        }

        /// <summary>
        /// The value of this element changed event handler.
        /// </summary>
        public event AttributeChangedEventHandler<T> Changed;

        object IAttributeAccessor.Value
        {
            get
            {
                return Value;
            }

            set
            {
                // A value of another type is ignored without notice; null is also ignored, because
                // a null value fails the pattern.
                if (value is T t)
                {
                    Value = t;
                }
            }
        }
    }
}
