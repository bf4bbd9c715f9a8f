/*
 * Combines a stored property with Commit and adds an internal stage-value setter that returns a
 * bool.
 */
using Torverex.Contracts;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Contracts
{
    internal interface IStoredPropertyInternal<T> : IStoredProperty<T>, IStageable
    {
        bool SetStageValueInternal(T value);
    }
}
