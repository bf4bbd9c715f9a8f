/*
 * Writes one dry-contact key and bitfield for the given device and type through
 * DevSetDryContactIo. The call is skipped when the manager or its ComInterface is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevSetDryContactIoComCommand : TiUsbManagerComCommand
    {
        private readonly byte _device;
        private readonly byte _type;
        private readonly ushort _key;
        private readonly uint _bitfield;
        /// <summary>
        /// Mutable because the call takes the handle by ref.
        /// </summary>
        private ulong _handle;

        public DevSetDryContactIoComCommand(ulong handle, byte device, byte type, ushort key, uint bitfield)
        {
            _bitfield = bitfield;
            _key = key;
            _type = type;
            _device = device;
            _handle = handle;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            comUsbManager?.ComInterface?.DevSetDryContactIo(ref _handle, _device, _type, _key, _bitfield);
        }
    }
}
