namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Update check and launch; a true result from the combined call means a restart follows.
    /// </summary>
    public interface IApplicationUpdate
    {
        /// <summary>
        /// Checks for an application update and, if one is available, starts the update procedure.
        /// </summary>
        /// <returns>True if the update process was started (= update and restart take place), false otherwise.</returns>
		bool CheckForAndPerformUpdate();

        /// <summary>
        /// Checks if an application update is available.
        /// </summary>
        /// <returns>True if an update is available, false otherwise.</returns>
        bool IsUpdateAvailable();
    }
}
