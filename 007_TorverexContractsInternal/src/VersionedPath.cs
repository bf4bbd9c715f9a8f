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
        Included
    }
}
