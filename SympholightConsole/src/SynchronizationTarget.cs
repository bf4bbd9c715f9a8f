/*
 * Runs each action under a private lock, so actions passed in from different threads never run
 * concurrently.
 */
using System;
using Torverex.Contracts.Internal.Threading;

namespace SympholightConsole {
    public sealed class SynchronizationTarget : ISynchronizationTarget {
        private readonly object _lockObject = new object();

        public void ExecuteSynchronized(Action action) {
            lock (_lockObject) {
                action();
            }
        }
    }
}
