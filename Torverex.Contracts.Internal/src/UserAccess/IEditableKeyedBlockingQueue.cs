/*
 * A disposable queue of items keyed by Int32. Besides Enqueue and a cancellable Take, it lets
 * callers check, find and remove items by key, count them and copy them out.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IEditableKeyedBlockingQueue<TV> : IDisposable where TV : IKeyedItem
    {
        Int32 Count { get; }

        Boolean ContainsKey(Int32 key);

        IReadOnlyCollection<Int32> Keys { get; }

        Boolean Enqueue(TV item);

        TV Take(CancellationToken cancellationToken);

        Boolean Remove(TV item);

        Boolean Remove(Int32 key);

        TV Find(Int32 key);

        TV[] ToArray();
    }
}
