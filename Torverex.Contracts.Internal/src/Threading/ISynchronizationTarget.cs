/*
 * Runs a given Action under whatever synchronization the implementer provides.
 */
using System;

namespace Torverex.Contracts.Internal.Threading
{
    public interface ISynchronizationTarget
    {
        void ExecuteSynchronized(Action action);
    }
}
