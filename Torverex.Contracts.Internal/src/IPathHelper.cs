namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// A helper class to handle common paths in the system, e.g. the common applicaiton data
    /// directory while adding a certain versioning mechanism to the system.
    /// </summary>
    public interface IPathHelper
    {
        /// <summary>
        /// Gets the root directory for global data.
        /// </summary>
        string CommonRootDirectory { get; }

        /// <summary>
        /// Gets the root directory for settings.
        /// </summary>
        string SettingsRootDirectory { get; }

        /// <summary>
        /// Gets the root directory for data that is intended to be stored locally.
        /// </summary>
        string DataRootDirectory { get; }

        /// <summary>
        /// Returns a path that points to the given folder and/or file with a given root and versioning path.
        /// The folder or file is not actually created by this method.
        /// </summary>
        /// <param name="root">The root path that should be used.</param>
        /// <param name="versionedPath">A value whether to versionize the path based on instance and/or platform</param>
        /// <param name="pathNodes">A list of subpaths to append</param>
        /// <returns>The full path for what has been requested</returns>
        string GetPath( RootPathKind root, VersionedPath versionedPath, params string[] pathNodes );

        /// <summary>
        /// Returns paths that point to the given folder and/or file with a given root.
        /// Paths may include versioning information.
        /// The folder or file is not actually created by this method. 
        /// This overload of the method includes base paths.
        /// </summary>
        /// <param name="root">The root path that should be used.</param>
        /// <param name="pathNodes">A list of subpaths to append</param>
        /// <returns>The full paths for what has been requested</returns>
        string[] GetAllVersionedPaths( RootPathKind root, params string[] pathNodes );

        /// <summary>
        /// Copies a settings file from one of the locations given.
        /// </summary>
        /// <remarks>
        /// "From" means: Save to first location, load from remaining locations if first one doesn't exist.
        /// </remarks>
        /// <param name="pathNodes">The file path (relative) to check and possibly restore</param>
        void UpdateSettingsFile( params string[] pathNodes );

        /// <summary>
        /// Deletes all content of a given directory.
        /// </summary>
        /// <param name="folderName">Full path to the folder</param>
        void ClearFolder( string folderName );
    }
}
