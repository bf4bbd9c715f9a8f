namespace Torverex.RenderEngine.Core
{
	/// <summary>
	/// Render engine module configuration updater interface.
	/// </summary>
	public interface IEngineModuleConfigUpdater
	{
		/// <summary>
		/// Lock the update relevant parts of the configuration for changing.
		/// </summary>
		void LockConfiguration();

		/// <summary>
		/// Unlock the update relevant parts of the configuration.
		/// </summary>
		void UnlockConfiguration();

		/// <summary>
		/// Update the cached configured entities. Called with the entity lock.
		/// </summary>
		void UpdateEntities();
	}
}
