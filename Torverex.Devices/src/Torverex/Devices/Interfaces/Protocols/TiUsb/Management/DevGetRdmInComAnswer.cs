/*
 * Carries one received RDM frame, with its port, frame key and flags. On Execute it passes them to
 * TiUsbRdmScheduler.ProcessRdmResponse.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevGetRdmInComAnswer : TiUsbManagerComAnswer
    {
        private readonly TiUsbRdmScheduler _rdmScheduler;
        private readonly byte _portNo;
        private readonly byte[] _rdmBuffer;
        private readonly uint _frameKey;
        private readonly ushort _rdmFlags;

        public DevGetRdmInComAnswer(TiUsbRdmScheduler rdmScheduler, byte portNo, byte[] rdmBuffer, uint frameKey, ushort rdmFlags)
        {
            _rdmFlags = rdmFlags;
            _frameKey = frameKey;
            _rdmBuffer = rdmBuffer;
            _portNo = portNo;
            _rdmScheduler = rdmScheduler;
        }

        /// <summary>
        /// Appends the frame key and port number to the base description, so related answers and
        /// commands can be matched by key in diagnostic text.
        /// </summary>
        internal override string GetInfo()
        {
            return base.GetInfo() + " FrameKey:" + _frameKey + " PortNo:" + _portNo;
        }

        internal override void Execute()
        {
            _rdmScheduler.ProcessRdmResponse(_rdmBuffer, _portNo, _frameKey, _rdmFlags);
        }
    }
}
