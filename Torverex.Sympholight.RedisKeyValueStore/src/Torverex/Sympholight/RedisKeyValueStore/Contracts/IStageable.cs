/*
 * Declares a single Commit step for objects that stage changes.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Contracts
{
    interface IStageable
    {
        void Commit();
    }
}
