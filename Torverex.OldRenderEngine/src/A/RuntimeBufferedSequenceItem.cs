/*
 * Base for sequence items that carry their own value buffer manager and leave to subclasses how
 * two buffers are combined at a given opacity.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace A
{
  internal abstract class RuntimeBufferedSequenceItem<T> : RuntimeSequenceItem
  {
    private readonly IValueBufferManager<T> bufferManager;

    internal IValueBufferManager<T> BufferManager
    {
      get
      {
        return bufferManager;
      }
    }

    protected RuntimeBufferedSequenceItem(RuntimeContent content, ContentObjectType type, Guid id, IValueBufferManager<T> manager, object tag)
      : base(content, type, id, tag)
    {
      bufferManager = manager;
    }

    public abstract void Mix(IValueBuffer<T> target, IValueBuffer<T> source, float opacity);
  }
}
