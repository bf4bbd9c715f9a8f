/*
 * Adds Clear to ConcurrentQueue by dequeuing and discarding items until TryDequeue reports empty.
 */
using System.Collections.Concurrent;

namespace SympholightCore.Common
{
    static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            while (queue.TryDequeue(out _))
               ;
        }

    }
}
