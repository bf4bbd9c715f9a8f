using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <summary>
    /// Internal interface to allow mocking out Commit
    /// </summary>
    /// <remarks>One alternative is to use ICommittable which works but prevents
    /// us from using the compiler to ensure the correctness of types</remarks>
    internal interface ICommittableStoredProperty<T> : IStoredProperty<T>, IInternalCommittable
    {
        /// <summary>
        /// Lets a caller compare a value with the property's own without committing it.
        /// </summary>
        bool Matches(T value);
    }

    /// <summary>
    /// Split out from ICommittableStoredProperty so a commit can be mocked without naming the
    /// element type.
    /// </summary>
    internal interface IInternalCommittable
    {
        void Commit();
    }

    /// <summary>
    /// Extends IStagedSet with internal staging methods to allow mocking for the sake of testability
    /// </summary>
    internal interface IInternalStagedSet<T> : IStagedSet<T>
    {
        /// <summary>
        /// Staging counterparts of the public set operations, exposed internally so tests can
        /// substitute them.
        /// </summary>
        void AddInternal(T element);

        void RemoveInternal(T element);

        void ClearInternal();

        /// <summary>
        /// Checks only the current stage, not committed contents.
        /// </summary>
        bool IsInCurrentStageSet(T element);
    }
}
