/*
 * Chooses one of five staged-set classes by an exact, case-sensitive match on the type name and
 * builds it around the given repository accessor and identifiers. Any other name, including null,
 * raises an ArgumentException whose message contains the name.
 */
using System;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.StageSetDefinitions;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <inheritdoc />
	internal class StoredPropertySetFactory : IStoredPropertySetFactory
	{
		/// <inheritdoc />
		public IStagedSet Create( string type, IStoredRepositoryAccessor database, string repositoryIdentifier,
			string namespaceIdentifier, string objectIdentifier, string propertySetIdentifier )
		{
			switch ( type )
			{
				case "LongStageSet":
				{
					// Each constructor receives the object identifier before the namespace
					// identifier, which is the reverse of the order in Create's own parameter
					// list.
					return new LongStageSet( database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertySetIdentifier );
				}
				case "BoolStageSet":
				{
					return new BoolStageSet( database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertySetIdentifier );
				}
				case "DoubleStageSet":
				{
					return new DoubleStageSet( database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertySetIdentifier );
				}
				case "StringStageSet":
				{
					return new StringStageSet( database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertySetIdentifier );
				}
				case "BinaryStageSet":
				{
					return new BinaryStageSet( database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertySetIdentifier );
				}
				default:
					throw new ArgumentException(
						string.Format( Resources.ArgumentExceptionTypeUnknownForFactory, type ), "type" );
			}
		}
	}
}
