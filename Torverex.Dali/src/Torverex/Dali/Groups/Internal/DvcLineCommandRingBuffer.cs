/*
 * Queues group commands for a line under a lock and drops the oldest entries past Size. A newer
 * direct arc level command replaces a queued one for the same group in place, keeping its position
 * in the queue.
 */
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace Torverex.Dali.Groups.Internal
{
  internal sealed class DvcLineCommandRingBuffer
  {
    private int _size;

    private bool _empty;
    private readonly List<DaliGroupManagerCommand> _queue = new List<DaliGroupManagerCommand>();

    private readonly object _lockQueue = new object();

    public DvcLineCommandRingBuffer(int maxsize)
    {
      Size = maxsize;
    }

    public int Size
    {
      get => _size;
      set => _size = value;
    }

    public bool IsEmpty
    {
      get => _empty;
      private set => _empty = value;
    }

    public void Enqueue(DaliGroupManagerCommand element)
    {
      if (element == null)
      {
        return;
      }

      lock (_lockQueue)
      {
        // Trims before appending, so at most Size entries remain and the list can reach Size + 1
        // after the append. For example, with Size 4 and six entries queued, two are removed.
        while (_queue.Count > Size)
        {
          _queue.RemoveAt(0);
        }

        for (int i = 0; i < _queue.Count; i++)
        {
          var el = _queue[i];
          if (AreBothEqual(element, el))
          {
            _queue[i] = element;
            return;
          }
        }

        _queue.Add(element);
        IsEmpty = false;
      }
    }

    public bool Dequeue(out DaliGroupManagerCommand element)
    {
      element = null;

      // Does not wait: if another thread holds the lock, it returns false even when commands are
      // queued.
      if (Monitor.TryEnter(_lockQueue))
      {
        try
        {
          if (_queue.Count > 0)
          {
            element = _queue[0];
            _queue.RemoveAt(0);
            IsEmpty = _queue.Count == 0;
          }
        }
        finally
        {
          Monitor.Exit(_lockQueue);
        }

        return (element != null);
      }

      return false;
    }

    /// <summary>
    /// Only DaliDirectArcLevelGroupCommand instances with the same GroupId match, so every other
    /// command type is always appended.
    /// </summary>
    private static bool AreBothEqual(DaliGroupManagerCommand entryOfGroup, DaliGroupManagerCommand entryFromQueue)
    {
      if (entryOfGroup.GetType() != typeof(DaliDirectArcLevelGroupCommand))
      {
        return false;
      }
      if (entryOfGroup.GetType() != entryFromQueue.GetType())
      {
        return false;
      }
      if (entryOfGroup.GroupId != entryFromQueue.GroupId)
      {
        return false;
      }
      return true;
    }
  }
}
