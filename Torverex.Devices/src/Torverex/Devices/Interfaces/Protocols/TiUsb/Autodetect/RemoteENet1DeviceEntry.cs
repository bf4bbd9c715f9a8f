/*
 * Entry built on a source object; GetDevice returns its device as a RemoteENet1Device, and Process
 * defers to the base type.
 */
using A;
using Torverex.Devices.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Autodetect
{
    internal sealed class RemoteENet1DeviceEntry : AWA
    {
        public RemoteENet1DeviceEntry(EZA source)
            : base(source)
        {
        }

        public RemoteENet1Device GetDevice() => this.J<RemoteENet1Device>();

        internal void Process() => this.K();
    }
}
