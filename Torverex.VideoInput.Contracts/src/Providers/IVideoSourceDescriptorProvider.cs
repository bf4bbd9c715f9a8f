using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace Torverex.VideoInput.Contracts.Providers
{
    /// <summary>
    /// Creates <see cref="IVideoSourceDescriptor"/> instances.
    /// </summary>
    public interface IVideoSourceDescriptorProvider
    {
        /// <summary>
        /// Creates a descriptor.
        /// </summary>
        /// <param name="name">The display name of the source.</param>
        /// <param name="identifier">The identifier of the source.</param>
        IVideoSourceDescriptor Create(string name, string identifier);

        /// <summary>
        /// Creates the descriptor of the video source that a system device of the show stands for.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        /// <returns>The descriptor of the source.</returns>
        IVideoSourceDescriptor CreateFromSystemDevice(ISystemDevice systemDevice);
    }
}
