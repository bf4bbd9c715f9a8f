/*
 * Maps a .NET full type name string to the matching concrete staged-set class, giving Namespace
 * one entry point for building sets of long, bool, double, string or byte[] elements. Any other
 * name throws ArgumentException.
 */
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.StageSetDefinitions;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    internal class StagedSetFactory : IStoredPropertySetFactory
    {
        public StagedSetFactory()
        { }

        /// <summary>
        /// Receives the namespace identifier before the object identifier but passes them to each
        /// constructor in object-then-namespace order, so callers must follow this method's
        /// parameter order. The strings compared are the ones Namespace passes, such as
        /// "System.Int64" for long.
        /// </summary>
        public IStagedSet Create(string type, IStoredRepositoryAccessor database, string repositoryIdentifier, string namespaceIdentifier, string objectIdentifier, string propertySetIdentifier)
        {
            switch (type)
            {
                case "System.Int64":
                    return new LongStageSet(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
                        propertySetIdentifier);

                case "System.Boolean":
                    return new BoolStageSet(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
                        propertySetIdentifier);

                case "System.Double":
                    return new DoubleStageSet(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
                        propertySetIdentifier);

                case "System.String":
                    return new StringStageSet(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
                        propertySetIdentifier);

                case "System.Byte[]":
                    return new BinaryStageSet(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
                        propertySetIdentifier);
                // Matching is exact and case-sensitive, so "system.int64" or a short name such as
                // "long" ends up here.
                default:
                    throw new System.ArgumentException(string.Format(Resources.ArgumentExceptionTypeUnknownForFactory, type), "type");
            }
        }
    }
}
