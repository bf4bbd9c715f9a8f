namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Identifiers of the repositories in the key-value store, by area.
	/// </summary>
	public static class RepositoryType
	{
		/// <summary>
		/// Repositories of the configuration area.
		/// </summary>
		public static class Configuration
		{
			/// <summary>
			/// The blended effects of the show (the old render engine's effect repository).
			/// </summary>
			public static readonly string Blended = "Blended";
		}
	}
}
