/*
 * Sends two RDM buffers to the device behind the handle in one DevSetRdmOut call, each buffer with
 * its own port and frame key. GetInfo describes both halves.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevSetRdmOutComCommand : TiUsbManagerComCommand
    {
        private readonly ushort _portNo1;
        private readonly uint _frameKey1;
        private readonly ushort _portNo2;
        private readonly uint _frameKey2;
        /// <summary>
        /// The handle and both buffers are mutable only because the interop call takes them by ref.
        /// </summary>
        private ulong _handle;
        private byte[] _saRdmBuffer1;
        private byte[] _saRdmBuffer2;

        public DevSetRdmOutComCommand(ulong handle, byte[] saRdmBuffer1, ushort portNo1, uint frameKey1, byte[] saRdmBuffer2, ushort portNo2, uint frameKey2)
        {
            _frameKey2 = frameKey2;
            _portNo2 = portNo2;
            _saRdmBuffer2 = saRdmBuffer2;
            _frameKey1 = frameKey1;
            _portNo1 = portNo1;
            _saRdmBuffer1 = saRdmBuffer1;
            _handle = handle;
        }

        internal override string GetInfo()
        {
            // Reads Length on both buffers, so both must be non-null when this is called.
            // TiUsbRdmThread, for example, passes an empty array as the second buffer.
            return base.GetInfo() + " FrameKey1:" + _frameKey1 + " PortNo1:" + _portNo1 + " BufferCount1:" + _saRdmBuffer1.Length +
                   " FrameKey2:" + _frameKey2 + " PortNo2:" + _portNo2 + " BufferCount2:" + _saRdmBuffer2.Length;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            comUsbManager?.ComInterface?.DevSetRdmOut(ref _handle, ref _saRdmBuffer1, _portNo1, _frameKey1, ref _saRdmBuffer2, _portNo2, _frameKey2);
        }
    }
}
