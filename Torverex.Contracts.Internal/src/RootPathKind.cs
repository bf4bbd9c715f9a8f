namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Describes pre-defined, common system level paths that may be referenced by software.
    /// </summary>
    public enum RootPathKind
    {
        /// <summary>
        /// Selects which root the path helper builds on; ordinal values start at 0.
        /// </summary>
        CommonData,
        LocalData,
        Settings,

        /// <summary>
        /// The name the console frontend uses for the data root (the path helper's data root
        /// directory, as LocalData).
        /// </summary>
        Data = LocalData
    }
}
