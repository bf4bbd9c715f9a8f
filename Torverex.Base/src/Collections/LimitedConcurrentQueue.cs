using System.Collections.Concurrent;

namespace Torverex.Base.Collections
{
  /// <summary>
  /// Thread-safe FIFO queue that holds at most <see cref="Limit"/> items. When the queue is full,
  /// either the oldest items are dropped to make room (removeOldestOnOverflow = true) or the new
  /// item is refused (removeOldestOnOverflow = false).
  /// </summary>
  public class LimitedConcurrentQueue<T> : ConcurrentQueue<T>
  {
    private readonly object _enqueueLock = new object();

    public LimitedConcurrentQueue(int limit, bool removeOldestOnOverflow = true)
    {
      Limit = limit < 1 ? 1 : limit;
      RemoveOldestOnOverflow = removeOldestOnOverflow;
    }

    /// <summary>
    /// The largest number of items the queue holds.
    /// </summary>
    public int Limit { get; }

    /// <summary>
    /// True: the oldest items make room for a new one. False: a new item is refused while the
    /// queue is full.
    /// </summary>
    public bool RemoveOldestOnOverflow { get; }

    /// <summary>
    /// Adds the item within the limit.
    /// </summary>
    public new void Enqueue(T item)
    {
      EnqueueAndCountLimitationRemovedObjects(item);
    }

    /// <summary>
    /// Adds the item within the limit and returns how many items the limit cost: the number of
    /// old items dropped, or 1 when the new item itself was refused.
    /// </summary>
    public int EnqueueAndCountLimitationRemovedObjects(T item)
    {
      var removed = 0;
      lock (_enqueueLock)
      {
        if (!RemoveOldestOnOverflow)
        {
          if (Count >= Limit)
          {
            return 1;
          }
          base.Enqueue(item);
          return 0;
        }

        base.Enqueue(item);
        while (Count > Limit && TryDequeue(out _))
        {
          removed++;
        }
      }
      return removed;
    }
  }
}
