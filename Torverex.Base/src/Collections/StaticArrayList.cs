/*
 * Fixed-capacity list over an array: Add writes at Count and increments it, the indexer reaches
 * any slot regardless of Count, and adding past the array length throws IndexOutOfRangeException.
 */
namespace Torverex.Base.Collections
{
  internal class StaticArrayList<T>
  {
    private readonly T[] _data;

    public StaticArrayList(int capacity)
    {
      _data = new T[capacity];
    }

    public StaticArrayList(T[] data)
    {
      _data = data;
    }

    public int Count { get; private set; }

    public T this[int index]
    {
      get
      {
        return _data[index];
      }
      set
      {
        _data[index] = value;
      }
    }

    public void Add(T t)
    {
      _data[Count++] = t;
    }

    public void Add(ref T t)
    {
      _data[Count++] = t;
    }

    /// <summary>
    /// Only resets Count, so old elements stay in the array until overwritten.
    /// </summary>
    public void Clear()
    {
      Count = 0;
    }
  }
}
