using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.VideoInput.Contracts.DeviceManagement
{
    /// <summary>
    /// The repository of the video source interfaces of the show.
    /// </summary>
    public interface IVideoSourceInterfaceRepository : IFunctionalInterfaceRepository<IVideoSourceInterface>
    {
    }
}
