/*
 * Declares running a given action under the implementer's synchronization.
 */
using System;

namespace Torverex.Base.Threading
{
    public interface ISynchronizationTarget
    {
        void ExecuteSynchronized(Action action);
    }
}
