using System.Collections.Concurrent;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Hands out reference-counted <see cref="ValueBuffer{TValueType}"/>s and keeps the released
    /// ones for reuse.
    /// </summary>
    /// <typeparam name="TValueType">The type of the values.</typeparam>
    public sealed class ValueBufferManager<TValueType> : IValueBufferManager<TValueType>
    {
        #region Fields

        private readonly ConcurrentBag<ValueBuffer<TValueType>> _pool = new ConcurrentBag<ValueBuffer<TValueType>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new manager.
        /// </summary>
        /// <param name="bufferLength">The length of the buffers managed by this instance.</param>
        public ValueBufferManager(int bufferLength)
        {
            BufferLength = bufferLength;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the length of the buffers managed by this instance; new buffers get at
        /// least this capacity.
        /// </summary>
        public int BufferLength { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Allocates a buffer of the given length holding one reference.
        /// </summary>
        /// <param name="length">The number of values required.</param>
        /// <returns>The buffer.</returns>
        public ValueBuffer<TValueType> AllocateBuffer(int length)
        {
            ValueBuffer<TValueType> buffer;
            if (!_pool.TryTake(out buffer))
            {
                buffer = new ValueBuffer<TValueType>(this, length > BufferLength ? length : BufferLength);
            }

            buffer.Reset(length);
            return buffer;
        }

        IValueBuffer<TValueType> IValueBufferManager<TValueType>.AllocateBuffer(int length)
        {
            return AllocateBuffer(length);
        }

        internal void ReturnBuffer(ValueBuffer<TValueType> buffer)
        {
            _pool.Add(buffer);
        }

        #endregion
    }
}
