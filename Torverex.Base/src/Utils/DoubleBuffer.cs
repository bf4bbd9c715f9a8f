using System;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Two slots: a writer fills the back slot, <see cref="Swap"/> makes the last written value
    /// the front one, and <see cref="Read"/> returns the front value. Writer and reader may be
    /// different threads.
    /// </summary>
    /// <typeparam name="T">Type of the buffered value.</typeparam>
    public sealed class DoubleBuffer<T>
    {
        private readonly object _lock = new object();
        private T _back;
        private T _front;

        /// <summary>
        /// Stores a value in the back slot; a value not yet swapped is replaced.
        /// </summary>
        public void Write(T value)
        {
            lock (_lock)
            {
                _back = value;
            }
        }

        /// <summary>
        /// Exchanges the slots, so the last written value becomes readable.
        /// </summary>
        public void Swap()
        {
            lock (_lock)
            {
                T front = _front;
                _front = _back;
                _back = front;
            }
        }

        /// <summary>
        /// Returns the front value.
        /// </summary>
        public T Read()
        {
            lock (_lock)
            {
                return _front;
            }
        }
    }
}
