using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.StageSetDefinitions
{
    /// <summary>
    /// Set of binary values. Values are held by reference, so the same array instance is one
    /// element; the repository compares the bytes.
    /// </summary>
    public sealed class BinaryStageSet : StageSet<byte[]>
    {
        public static string Type = typeof(BinaryStageSet).FullName;

        public BinaryStageSet(IStoredRepositoryAccessor storedRepositoryAccessor, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, string propertyIdentifier) : base(storedRepositoryAccessor, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier)
        {
        }

        /// <summary>
        /// Same staging rule as LongStageSet.Add.
        /// </summary>
        public override void Add(byte[] element)
        {
            if (!IsInCurrentStageSet(element))
            {
                AddInternal(element);
                _storedRepositoryAccessor.AddValueToPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
                _writtenValues.Add(element);
            }
        }

        public override void Remove(byte[] element)
        {
            RemoveInternal(element);
            _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, element);
        }

        public override void Clear()
        {
            ClearFromRepository(x => _storedRepositoryAccessor.RemoveValueFromPropertySet(RepositoryIdentifier, ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, x));
        }
    }
}
