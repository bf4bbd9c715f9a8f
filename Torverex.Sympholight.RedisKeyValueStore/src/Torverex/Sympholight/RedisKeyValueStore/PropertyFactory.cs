/*
 * Turns a type name into the matching stored property object, bound to one repository, object,
 * namespace and property identifier. Each case builds a different concrete class, but all of them
 * take the same identifiers. Callers get back only the IStoredProperty interface.
 */
using System;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.PropertyDefinitions;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	internal sealed class PropertyFactory : IStoredPropertyFactory
	{
		#region Constructors

		public PropertyFactory()
		{
		}

		#endregion

		#region IStoredPropertyFactory Members

		/// <summary>
		/// The type names are matched exactly and case-sensitively, so "int64" or "bool" fall
		/// through to the exception. Create takes the namespace identifier before the object
		/// identifier, but every constructor below receives objectIdentifier first. Keep that
		/// swapped order when adding a case.
		/// </summary>
		public IStoredProperty Create(string type, IStoredRepositoryAccessor database, string repositoryIdentifier,
			string namespaceIdentifier, string objectIdentifier, string propertyIdentifier)
		{
			switch (type)
			{
				case "Int64":
					return new StoredLongProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);

				case "Double":
					return new StoredDoubleProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);

				case "Bool":
					return new StoredBoolProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);

				case "String":
					return new StoredStringProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);

				case "Binary":
					return new StoredBinaryProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);
				case "Mac":
					return new MacProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);
				case "Guid":
					return new GuidProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);
				case "LayoutItemArrangement":
					return new LayoutItemArrangementProperty(database, repositoryIdentifier, objectIdentifier, namespaceIdentifier,
						propertyIdentifier);
				// A null type also lands here, because a switch over a null string matches no case
				// label. The message names the rejected type and the parameter name "type".
				default:
					throw new ArgumentException(string.Format(Resources.ArgumentExceptionTypeUnknownForFactory, type), "type");
			}
		}

		#endregion
	}
}
