namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Creates the stored objects of one repository.
	/// </summary>
	public interface IStoredObjectFactory<out T>
	{
		T CreateObject( IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier );
	}
}
