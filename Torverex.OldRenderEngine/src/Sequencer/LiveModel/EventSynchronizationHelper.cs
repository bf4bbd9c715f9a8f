using System;
using System.Threading;

namespace Torverex.OldRenderEngine.Sequencer.LiveModel
{
    /// <summary>
    /// Adds and removes event listeners on a delegate field without a lock, so that events with
    /// explicit accessors stay safe when listeners come and go from several threads.
    /// </summary>
    internal static class EventSynchronizationHelper
    {
        /// <summary>
        /// Adds a listener to the delegate held in the given field.
        /// </summary>
        public static void EventListenerAdd<T>(ref T handlers, T value) where T : Delegate
        {
            T observed;
            T current = handlers;
            do
            {
                observed = current;
                current = Interlocked.CompareExchange(ref handlers, (T) Delegate.Combine(observed, value), observed);
            }
            while (current != observed);
        }

        /// <summary>
        /// Removes a listener from the delegate held in the given field.
        /// </summary>
        public static void EventListenerRemove<T>(ref T handlers, T value) where T : Delegate
        {
            T observed;
            T current = handlers;
            do
            {
                observed = current;
                current = Interlocked.CompareExchange(ref handlers, (T) Delegate.Remove(observed, value), observed);
            }
            while (current != observed);
        }
    }
}
