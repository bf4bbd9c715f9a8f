namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// A repository of stored objects.
	/// </summary>
	public interface IStoredRepository
	{
		/// <summary>
		/// Writes every object of the repository to the store through
		/// <paramref name="storedRepositoryAccessor"/>.
		/// </summary>
		void ReportAll( IStoredRepositoryAccessor storedRepositoryAccessor );
	}
}
