namespace Torverex.VideoInput.Contracts.SourcesManagement
{
    /// <summary>
    /// Describes a video source by its display name and its identifier.
    /// </summary>
    public interface IVideoSourceDescriptor
    {
        /// <summary>
        /// Gets the display name of the source.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the identifier of the source.
        /// </summary>
        string Identifier { get; }
    }
}
