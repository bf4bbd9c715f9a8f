namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Writes the objects of a repository; every change is announced to the subscribers of the
	/// repository and made current for them by <see cref="Commit"/>.
	/// </summary>
	public interface IStoredRepositoryAccessor
	{
		void CreateObject( string repositoryIdentifier, string type, string objectIdentifier );

		void DeleteObject( string repositoryIdentifier, string objectIdentifier );

		void DeleteAllObjects( string repositoryIdentifier );

		void SetProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier, bool value );

		void SetProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier, string value );

		void SetProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier, byte[] value );

		void SetProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier, long value );

		void SetProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier, double value );

		void DeleteProperty( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertyIdentifier );

		void AddValueToPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, bool value );

		void AddValueToPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, string value );

		void AddValueToPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, long value );

		void AddValueToPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, double value );

		void AddValueToPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, byte[] value );

		void RemoveValueFromPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, bool value );

		void RemoveValueFromPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, string value );

		void RemoveValueFromPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, long value );

		void RemoveValueFromPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, double value );

		void RemoveValueFromPropertySet( string repositoryIdentifier, string objectIdentifier, string propertyNamespace, string propertySetIdentifier, byte[] value );

		/// <summary>
		/// Commits the changes of one repository.
		/// </summary>
		void Commit( string repositoryIdentifier );

		/// <summary>
		/// Commits the changes of all repositories.
		/// </summary>
		void CommitAll();
	}
}
