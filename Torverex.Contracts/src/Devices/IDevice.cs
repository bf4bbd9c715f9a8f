/*
 * A device reached through its controller info.
 */
namespace Torverex.Contracts.Devices
{
    public interface IDevice
    {
        IControllerInfo ControllerInfo { get; }
    }
}
