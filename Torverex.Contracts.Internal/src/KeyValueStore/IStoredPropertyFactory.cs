namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Creates stored properties by their type name (see <see cref="StoredPropertyType"/>).
	/// </summary>
	public interface IStoredPropertyFactory
	{
		IStoredProperty Create( string type, IStoredRepositoryAccessor database, string repositoryIdentifier, string namespaceIdentifier, string objectIdentifier, string propertyIdentifier );
	}
}
