namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Creates stored property sets by their type name.
	/// </summary>
	public interface IStoredPropertySetFactory
	{
		IStagedSet Create( string type, IStoredRepositoryAccessor database, string repositoryIdentifier, string namespaceIdentifier, string objectIdentifier, string propertySetIdentifier );
	}
}
