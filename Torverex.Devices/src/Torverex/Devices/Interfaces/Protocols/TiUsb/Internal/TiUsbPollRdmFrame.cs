/*
 * Poll jobs and an answer for RDM and I/O on TiUsb targets. TiUsbPollRdmFrame reads incoming RDM
 * data from one port and, when any arrives, posts a TiUsbRdmAnswer through the manager, which
 * later hands the data to the RDM scheduler's OnFrameReceived. TiUsbSetDmxOutFrame and
 * TiUsbSetDryContactFrame each write their stored data to the target in a single call when polled.
 * Target handles are non-readonly fields because the com calls take them by ref.
 */
using log4net.Repository;
using Torverex.Devices.Interfaces.Internal;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Internal
{
    internal sealed class TiUsbRdmAnswer : TiUsbManagerComAnswer
    {
        /*
         * Fields Declaration
         */
        private readonly TiUsbRdmScheduler _scheduler;

        private readonly byte _portId;
        private readonly byte[] _dataBytes;
        private readonly uint _packetId;
        private readonly ushort _dataFlags;
        /*
         * Methods
         */
        public TiUsbRdmAnswer(TiUsbRdmScheduler scheduler, byte portId, byte[] dataBytes, uint packetId, ushort dataFlags)
        {
            _dataFlags = dataFlags;
            _packetId = packetId;
            _dataBytes = dataBytes;
            _portId = portId;
            _scheduler = scheduler;
        }
        internal override string GetDescription()
        {
            // Describes the answer by packet id and port, added to the base description.
            return base.GetDescription() + "  - RdmAnswer:" + _packetId.ToString() + " Port: " + _portId.ToString();
        }

        internal override void NotifyAnswer()
        {
            // Forwards in the scheduler's own argument order: data, port, packet id, flags.
            _scheduler.OnFrameReceived(_dataBytes, _portId, _packetId, _dataFlags);
        }
    }

    internal sealed class TiUsbPollRdmFrame : TiUsbPollComAnswer
    {
        /*
         * Fields Declaration
         */
        private readonly byte _portId;
        private ulong _targetHandle;
        private readonly TiUsbRdmScheduler _scheduler;
        private readonly uint _packetId;

        public TiUsbPollRdmFrame(TiUsbRdmScheduler scheduler, ulong tragetHandle, byte portId, uint packetId)
        {
            _packetId = packetId;
            _scheduler = scheduler;
            _portId = portId;
            _targetHandle = tragetHandle;
        }
        internal override string GetDescription()
        {
            // Same description format as TiUsbRdmAnswer, keyed by the packet id given at
            // construction rather than the one read back.
            return base.GetDescription() + "  - RdmAnswer:" + _packetId.ToString() + " Port: " + _portId.ToString();
        }

        internal override void PollTargetIo(TiUsbManager manager)
        {
            var dataBytes = new byte[0];
            var packetId = 0u;
            var flags = (ushort)0;

            // With a null manager or com interface no read happens and dataBytes stays an empty
            // array, so nothing is posted.
            manager?.ComInterface?.DevGetRdmIn(ref _targetHandle, _portId, out dataBytes, out packetId, out flags);

            // Only non-empty data produces an answer; the packet id and flags come from the device
            // read, not from the constructor.
            if (dataBytes != null && dataBytes.Length > 0)
            {
                manager?.SetAnswer(new TiUsbRdmAnswer(_scheduler, _portId, dataBytes, packetId, flags));
            }
        }
    }

    //Set data in output 
    internal sealed class TiUsbSetDmxOutFrame : TiUsbPollComAnswer
    {
        /*
        * Fields Declaration
        */
        private readonly uint _portData;
        private readonly uint _packetId;
        private ulong _targetHandle;
        private byte[] _dataBytes;
        private byte[] _ret0;
        /*
         * Methods
         */
        public TiUsbSetDmxOutFrame(ulong tragetHandle, byte[] dataBytes, uint portData, byte[] ret0, uint packetId)
        {
            _packetId = packetId;
            _ret0 = ret0;
            _portData = portData;
            _dataBytes = dataBytes;
            _targetHandle = tragetHandle;
        }
        internal override void PollTargetIo(TiUsbManager manager)
        {
            // Buffers are passed by ref, so the call may replace _dataBytes and _ret0 on this job.
            manager?.ComInterface?.DevSetDmxOut(ref _targetHandle, ref _dataBytes, _portData, ref _ret0, _packetId);
        }
    }
    internal sealed class TiUsbSetDryContactFrame : TiUsbPollComAnswer
    {
        /*
         * Fields
         */
        private readonly byte _portId;
        private readonly byte _inputId;
        private readonly ushort _portData;
        private readonly uint _packetId;
        private ulong _targetHandle;
        /*
         * Constructor
         */
        public TiUsbSetDryContactFrame(ulong tragetHandle, byte portId, byte inputId, ushort portData, uint packetId)
        {
            _packetId = packetId;
            _portData = portData;
            _inputId = inputId;
            _portId = portId;
            _targetHandle = tragetHandle;
        }
        internal override void PollTargetIo(TiUsbManager manager)
        {
            // Skipped entirely when the manager or its com interface is null.
            manager?.ComInterface?.DevSetDryContactIo(ref _targetHandle, _portId, _inputId, _portData, _packetId);
        }
    }
}
