namespace A
{
    /// <summary>
    /// Names and texts that the repository classes read and that have no entry in <see cref="Torverex.Devices.Resources"/>.
    /// </summary>
    internal static class RepositoryConstants
    {
        /// <summary>
        /// Message for a layout whose dimension count is neither 2 nor 3.
        /// </summary>
        internal const string NotSupportedLayoutDimensions = "Only layouts with 2 or 3 dimensions can be stored.";
    }
}
