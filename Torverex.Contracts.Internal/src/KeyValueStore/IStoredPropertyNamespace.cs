namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// A named group of properties and property sets of a stored object; changes received from
	/// the store are staged and made current by <see cref="OnPropertyChangeCommit"/>.
	/// </summary>
	public interface IStoredPropertyNamespace
	{
		string RepositoryIdentifier { get; }

		string ObjectIdentifier { get; }

		string NamespaceIdentifier { get; }

		IStoredProperty<T> CreateProperty<T>( string type, string propertyIdentifier );

		IStoredProperty<T> CreateProperty<T>( string type, string propertyIdentifier, T value );

		IStagedSet<T> CreatePropertySet<T>( string type, string propertySetIdentifier );

		IStagedSet<T> CreatePropertySet<T>( string type, string propertySetIdentifier, T value );

		bool Clear();

		bool TryGetProperty( string propertyIdentifier, out IStoredProperty<bool> property );

		bool TryGetProperty( string propertyIdentifier, out IStoredProperty<string> property );

		bool TryGetProperty( string propertyIdentifier, out IStoredProperty<long> property );

		bool TryGetProperty( string propertyIdentifier, out IStoredProperty<double> property );

		bool TryGetProperty( string propertyIdentifier, out IStoredProperty<byte[]> property );

		bool TryGetPropertySet( string propertySetIdentifier, out IStagedSet<bool> propertySet );

		bool TryGetPropertySet( string propertySetIdentifier, out IStagedSet<string> propertySet );

		bool TryGetPropertySet( string propertySetIdentifier, out IStagedSet<long> propertySet );

		bool TryGetPropertySet( string propertySetIdentifier, out IStagedSet<double> propertySet );

		bool TryGetPropertySet( string propertySetIdentifier, out IStagedSet<byte[]> propertySet );

		void OnPropertyChanging( string propertyIdentifier, string value );

		void OnPropertyChanging( string propertyIdentifier, bool value );

		void OnPropertyChanging( string propertyIdentifier, long value );

		void OnPropertyChanging( string propertyIdentifier, double value );

		void OnPropertyChanging( string propertyIdentifier, byte[] value );

		void OnPropertyDeleting( string propertyIdentifier );

		void OnPropertySetValueRemoved( string propertySetIdentifier, string strValue );

		void OnPropertySetValueRemoved( string propertySetIdentifier, bool boolValue );

		void OnPropertySetValueRemoved( string propertySetIdentifier, long longValue );

		void OnPropertySetValueRemoved( string propertySetIdentifier, double doubleValue );

		void OnPropertySetValueRemoved( string propertySetIdentifier, byte[] binaryValue );

		void OnPropertySetValueAdded( string propertySetIdentifier, string strValue );

		void OnPropertySetValueAdded( string propertySetIdentifier, bool boolValue );

		void OnPropertySetValueAdded( string propertySetIdentifier, long longValue );

		void OnPropertySetValueAdded( string propertySetIdentifier, double doubleValue );

		void OnPropertySetValueAdded( string propertySetIdentifier, byte[] binaryValue );

		void OnPropertyChangeCommit();
	}
}
