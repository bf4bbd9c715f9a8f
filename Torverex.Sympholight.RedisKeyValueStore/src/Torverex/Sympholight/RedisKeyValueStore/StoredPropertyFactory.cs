/*
 * Maps a property type name to a new stored-property instance bound to the given accessor and
 * identifiers, and StoredPropertyNamespace calls it when a property is first created or first
 * changed. Each call builds a fresh object, so nothing is cached or shared between calls.
 */
namespace Torverex.Sympholight.RedisKeyValueStore
{
	using System;
	using Torverex.Contracts.Internal.KeyValueStore;
	using Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions;
	using Torverex.Sympholight.RedisKeyValueStore.Properties;

	internal class StoredPropertyFactory : IStoredPropertyFactory
	{
		public IStoredProperty Create(string type, IStoredRepositoryAccessor database, string repositoryIdentifier, string namespaceIdentifier, string objectIdentifier, string propertyIdentifier)
		{
			// Matching is exact and case-sensitive; a null type matches no case and falls through
			// to the exception below.
			switch (type)
			{
				case "LongProperty":
					return new StoredLongProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "DoubleProperty":
					return new StoredDoubleProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "BoolProperty":
					return new StoredBoolProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "StringProperty":
					return new StoredStringProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				// The byte[] key is "StoredBinaryProperty", unlike the other primitive keys, and
				// it is the string OnPropertyChanging(byte[]) passes.
				case "StoredBinaryProperty":
					return new StoredBinaryProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "MacProperty":
					return new MacProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "GuidProperty":
					return new GuidProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
				case "LayoutItemArrangementProperty":
					return new LayoutItemArrangementProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier, propertyIdentifier);
			}
			throw new ArgumentException(String.Format(Resources.ArgumentExceptionTypeUnknownForFactory,type),"type");
		}
	}
}
