/*
 * Combines a stored property with Commit and a TrySetValue that reports success.
 */
namespace A
{
    using Torverex.Contracts.Internal.KeyValueStore;

    internal interface IStoredPropertyInternal<T> : IStoredProperty<T>, IStoredProperty, ICommittable
    {
        bool TrySetValue(T value);
    }
}
