/*
 * Sends two DMX buffers to the device behind the handle in a single DevSetDmxOut call, each buffer
 * tagged with its own universe.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevSetDmxOutComCommand : TiUsbManagerComCommand
    {
        private readonly uint _universe1;
        private readonly uint _universe2;
        /// <summary>
        /// The handle and both buffers are mutable fields only because the interop call takes them
        /// by ref.
        /// </summary>
        private ulong _handle;
        private byte[] _dmxBuffer1;
        private byte[] _dmxBuffer2;

        public DevSetDmxOutComCommand(ulong handle, byte[] dmxBuffer1, uint universe1, byte[] dmxBuffer2, uint universe2)
        {
            _universe2 = universe2;
            _dmxBuffer2 = dmxBuffer2;
            _universe1 = universe1;
            _dmxBuffer1 = dmxBuffer1;
            _handle = handle;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            // Nothing is sent when the manager or its ComInterface is null.
            comUsbManager?.ComInterface?.DevSetDmxOut(ref _handle, ref _dmxBuffer1, _universe1, ref _dmxBuffer2, _universe2);
        }
    }
}
