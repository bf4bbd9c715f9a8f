namespace Torverex.Base.Collections
{
    /// <summary>
    /// Fixed-capacity ring of values; the derived classes add and remove the values.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public class RingBuffer<T>
    {
        /// <summary>The backing array.</summary>
        protected readonly T[] _data;
        /// <summary>The number of values the ring holds at most.</summary>
        protected readonly int _capacity;
        /// <summary>Index of the next value to read.</summary>
        protected int _readPos;
        /// <summary>Index of the next value to write.</summary>
        protected int _writePos;

        /// <summary>
        /// Creates an empty ring of the given capacity.
        /// </summary>
        public RingBuffer(int size)
        {
            _capacity = size;
            _data = new T[size];
        }

        /// <summary>
        /// Gets the number of values in the ring.
        /// </summary>
        public int Count { get; protected set; }

        /// <summary>
        /// Empties the ring.
        /// </summary>
        public void Clear()
        {
            System.Array.Clear(_data, 0, _data.Length);
            _readPos = 0;
            _writePos = 0;
            Count = 0;
        }
    }
}
