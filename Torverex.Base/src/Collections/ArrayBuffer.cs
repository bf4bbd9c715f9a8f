/*
 * Wraps a fixed array and fills it from slot zero, with Count telling how many slots Add has
 * filled. The indexer reads and writes any slot of the array, whatever Count is.
 */
namespace Torverex.Base.Collections
{
    internal class ArrayBuffer<T>
    {
        private readonly T[] _items;

        private int _count;

        public int Count
        {
            get
            {
                return _count;
            }
            private set
            {
                _count = value;
            }
        }

        public ArrayBuffer(int size)
        {
            _items = new T[size];
        }

        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so writes through either reference
        /// show in both.
        /// </summary>
        public ArrayBuffer(T[] items)
        {
            _items = items;
        }

        public T this[int index]
        {
            get
            {
                return _items[index];
            }
            set
            {
                _items[index] = value;
            }
        }

        public void Add(T item)
        {
            // Writes at Count and then advances it; the array never grows, so adding once Count
            // reaches its length throws IndexOutOfRangeException.
            _items[Count++] = item;
        }

        public void Add(ref T item)
        {
            _items[Count++] = item;
        }

        public void Clear()
        {
            // Only resets Count; earlier elements stay in the array and can still be read through
            // the indexer.
            Count = 0;
        }
    }
}
