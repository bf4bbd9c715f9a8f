/*
 * Reads one incoming RDM frame from a port of the device behind the handle. When bytes arrive, it
 * queues a DevGetRdmInComAnswer so the scheduler processes them.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevGetRdmInComCommand : TiUsbManagerComCommand
    {
        private readonly TiUsbRdmScheduler _rdmScheduler;
        private readonly byte _portNo;
        /// <summary>
        /// Not readonly because DevGetRdmIn takes the handle by ref.
        /// </summary>
        private ulong _handle;
        /// <summary>
        /// This key appears only in GetInfo; the answer carries the frame key the device returns.
        /// </summary>
        private readonly uint _frameKey;

        public DevGetRdmInComCommand(TiUsbRdmScheduler rdmScheduler, ulong handle, byte portNo, uint frameKey)
        {
            _frameKey = frameKey;
            _rdmScheduler = rdmScheduler;
            _portNo = portNo;
            _handle = handle;
        }

        internal override string GetInfo()
        {
            return base.GetInfo() + " FrameKey:" + _frameKey + " PortNo:" + _portNo;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            byte[] rdmBuffer = new byte[0];
            uint frameKey = 0;
            ushort rdmFlags = 0;

            comUsbManager?.ComInterface?.DevGetRdmIn(ref _handle, _portNo, out rdmBuffer, out frameKey, out rdmFlags);
            // A null or empty buffer ends here without an answer. This also covers a null manager
            // or interface, because the call is then skipped and the buffer stays empty.
            if (rdmBuffer == null || rdmBuffer.Length == 0) 
                return;
            
            comUsbManager?.EnqueueComAnswer(new DevGetRdmInComAnswer(_rdmScheduler, _portNo, rdmBuffer, frameKey, rdmFlags));
        }
    }
}
