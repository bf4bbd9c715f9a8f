using System;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// An object of a repository in the key-value store, made of property namespaces.
	/// </summary>
	public interface IStoredObject : IDisposable
	{
		string Type { get; }

		string ObjectIdentifier { get; }

		string RepositoryIdentifier { get; }

		void Initialize();

		void OnObjectCommand( string command );

		bool CreateNamespace( IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string objectIdentifier, string namespaceIdentifier, out IStoredPropertyNamespace propertyNamespace );

		bool TryGetNamespace( string namespaceIdentifier, out IStoredPropertyNamespace propertyNamespace );

		bool RemoveNamespace( string namespaceIdentifier );

		void OnPropertyChanging( string namespaceIdentifier, string propertyIdentifier, string value );

		void OnPropertyChanging( string namespaceIdentifier, string propertyIdentifier, bool value );

		void OnPropertyChanging( string namespaceIdentifier, string propertyIdentifier, long value );

		void OnPropertyChanging( string namespaceIdentifier, string propertyIdentifier, double value );

		void OnPropertyChanging( string namespaceIdentifier, string propertyIdentifier, byte[] value );

		void OnPropertyDeleting( string namespaceIdentifier, string propertyIdentifier );

		void OnPropertySetValueRemoved( string namespaceIdentifier, string propertySetIdentifier, string strValue );

		void OnPropertySetValueRemoved( string namespaceIdentifier, string propertySetIdentifier, bool boolValue );

		void OnPropertySetValueRemoved( string namespaceIdentifier, string propertySetIdentifier, long longValue );

		void OnPropertySetValueRemoved( string namespaceIdentifier, string propertySetIdentifier, double doubleValue );

		void OnPropertySetValueRemoved( string namespaceIdentifier, string propertySetIdentifier, byte[] binaryValue );

		void OnPropertySetValueAdded( string namespaceIdentifier, string propertySetIdentifier, string strValue );

		void OnPropertySetValueAdded( string namespaceIdentifier, string propertySetIdentifier, bool boolValue );

		void OnPropertySetValueAdded( string namespaceIdentifier, string propertySetIdentifier, long longValue );

		void OnPropertySetValueAdded( string namespaceIdentifier, string propertySetIdentifier, double doubleValue );

		void OnPropertySetValueAdded( string namespaceIdentifier, string propertySetIdentifier, byte[] binaryValue );

		void OnPropertyChangeCommit();
	}
}
