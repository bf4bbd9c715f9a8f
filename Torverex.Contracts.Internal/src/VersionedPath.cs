namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Describes a target for versioning a path.
    /// </summary>
    public enum VersionedPath
    {
        /// <summary>
        /// Values are ordinal from 0; appending is safer than inserting if they are stored
        /// numerically.
        /// </summary>
        None,
        Agnostic,
        Included,

        /// <summary>
        /// The name the console frontend uses for a path with the version folder included.
        /// </summary>
        Versioned = Included
    }
}
