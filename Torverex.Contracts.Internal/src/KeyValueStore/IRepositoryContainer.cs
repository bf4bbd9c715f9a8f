namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Holds the stored repositories of the system.
	/// </summary>
	public interface IRepositoryContainer
	{
		/// <summary>
		/// Writes the objects of every repository to the store.
		/// </summary>
		void ReportAllRepositories();
	}
}
