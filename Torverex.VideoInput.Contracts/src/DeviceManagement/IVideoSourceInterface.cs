using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// The functional interface of a video source device of the show.
    /// </summary>
    public interface IVideoSourceInterface : IFunctionalInterface
    {
        /// <summary>
        /// Gets or sets whether the source is enabled.
        /// </summary>
        bool Enabled { get; set; }
    }
}
