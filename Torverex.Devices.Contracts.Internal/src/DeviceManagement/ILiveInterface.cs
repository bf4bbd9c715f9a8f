/*
 * A live device that can also be muted and can disconnect its endpoints.
 */
namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    public interface ILiveInterface : ILiveDevice
    {
        bool IsMuted { get; set; }

        void DisconnectEndpoints();
    }
}
