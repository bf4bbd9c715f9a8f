/*
 * Remote ENET1 device with connect, disconnect and DMX scheduling between earliest and deadline
 * times.
 */
namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    public interface IRemoteENet1Device : IRemoteENetDevice
    {
        void Connect();

        void Disconnect();

        void ScheduleDmx(int universe, byte startByte, byte[] data, long earliest, long deadline, byte frameId);
    }
}
