/*
 * Extends the staged set contract with internal add, remove and clear operations, plus a
 * membership check against the current stage set.
 */
using Torverex.Contracts;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Contracts
{
    internal interface IStagedSetInternal<T> : IStagedSet<T>
    {
        void AddInternal(T element);

        void RemoveInternal(T element);

        void ClearInternal();

        bool IsInCurrentStageSet(T element);
    }
}
