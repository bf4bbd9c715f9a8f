using System;
using System.Threading;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Reference-counted value buffer taken from a <see cref="ValueBufferManager{TValueType}"/>; it
    /// goes back to its manager's pool when the last reference is released.
    /// </summary>
    /// <typeparam name="TValueType">The type of the values.</typeparam>
    public sealed class ValueBuffer<TValueType> : IValueBuffer<TValueType>
    {
        #region Fields

        private readonly ValueBufferManager<TValueType> _manager;
        private TValueType[] _data;
        private int _length;
        private int _referenceCount;

        #endregion

        #region Constructors

        internal ValueBuffer(ValueBufferManager<TValueType> manager, int capacity)
        {
            _manager = manager;
            _data = new TValueType[capacity];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number of values in use; the data array grows when needed.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (value > _data.Length)
                {
                    Array.Resize(ref _data, value);
                }

                _length = value;
            }
        }

        /// <summary>
        /// Gets the number of current references to this buffer.
        /// </summary>
        public int ReferenceCount
        {
            get { return Volatile.Read(ref _referenceCount); }
        }

        /// <summary>
        /// Gets the data array; it may be longer than <see cref="Length"/>.
        /// </summary>
        public TValueType[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Gets the manager the buffer belongs to.
        /// </summary>
        public ValueBufferManager<TValueType> Manager
        {
            get { return _manager; }
        }

        IValueBufferManager<TValueType> IValueBuffer<TValueType>.Manager
        {
            get { return _manager; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a reference to this buffer.
        /// </summary>
        public void AddReference()
        {
            Interlocked.Increment(ref _referenceCount);
        }

        /// <summary>
        /// Releases one reference; the last one returns the buffer to its manager.
        /// </summary>
        public void Release()
        {
            int count = Interlocked.Decrement(ref _referenceCount);
            if (count == 0)
            {
                _manager.ReturnBuffer(this);
            }
            else if (count < 0)
            {
                Interlocked.Exchange(ref _referenceCount, 0);
                throw new InvalidOperationException("The buffer has already been released.");
            }
        }

        internal void Reset(int length)
        {
            Length = length;
            _referenceCount = 1;
        }

        #endregion
    }
}
