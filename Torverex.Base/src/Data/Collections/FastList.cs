using System;

namespace Torverex.Base.Data.Collections
{
  /// <summary>
  /// Array-backed list for hot paths: <see cref="Clear"/> only resets the count and keeps the
  /// array, so refilling a list of the same size allocates nothing.
  /// </summary>
  /// <typeparam name="T">The type of the items.</typeparam>
  internal sealed class FastList<T>
  {
    #region // Fields
    private T[] items = new T[4];
    private int count;
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the number of items.
    /// </summary>
    public int Count
    {
      get { return this.count; }
    }

    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    public T this[int index]
    {
      get
      {
        if ((uint)index >= (uint)this.count)
        {
          throw new ArgumentOutOfRangeException(nameof(index));
        }

        return this.items[index];
      }
    }
    #endregion



    #region // Methods
    /// <summary>
    /// Adds an item at the end, growing the array when it is full.
    /// </summary>
    public void Add(T item)
    {
      if (this.count == this.items.Length)
      {
        Array.Resize(ref this.items, this.items.Length * 2);
      }

      this.items[this.count++] = item;
    }

    /// <summary>
    /// Removes all items; the array is kept for reuse.
    /// </summary>
    public void Clear()
    {
      this.count = 0;
    }
    #endregion
  }
}
