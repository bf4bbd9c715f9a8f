/*
 * Adds internal add, remove, clear and current-stage membership operations to the staged set
 * contract.
 */
namespace A
{
    using Torverex.Contracts.Internal.KeyValueStore;

    internal interface IStagedSetInternal<T> : IStagedSet<T>, IStagedSet
    {
        void AddInternal(T element);

        void RemoveInternal(T element);

        void ClearInternal();

        bool IsInCurrentStageSet(T element);
    }
}
