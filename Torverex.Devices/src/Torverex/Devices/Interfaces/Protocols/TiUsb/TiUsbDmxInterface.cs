/*
 * Adapts a two-port TiUSB device to the DMX/RDM interface base class. For each update,
 * ScheduleUpdate picks one universe per port through the port mapping and falls back to per-port
 * default buffers. It then hands both frames to the shared DMX scheduler with a send window ending
 * shortly before the requested output time. RDM requests are queued on an RDM scheduler bound to
 * this device's handle, and its replies come back through OnRdmDataReceived as datagrams for the
 * base class. The constructor registers the system device with the manager, and OnDispose
 * unregisters it.
 */
using System;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Structs;
using SympholightCore.TiUsb.Interop;
using Torverex.Devices.Interfaces.Rdm;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    internal class TiUsbDmxInterface : TorverexDmxRdmInterface
    {
        private readonly byte[][] _defaultDmxData;
        private readonly ITorverexTiUsbCom _comInterface;
        private readonly LceDevice _liveDevice;
        private readonly TiUsbManager _tiUsbManager;
        private readonly TiUsbDmxScheduler _scheduler;
        private readonly TiUsbRdmScheduler _rdmScheduler;

        internal TiUsbDmxInterface(ISystemDevice device, LceDevice liveDevice, TiUsbManager tiUsbManager, TiUsbDmxScheduler scheduler, SympholightRdmManager sympholightRdmManager, TiUsbRdmScheduler rdmScheduler)
            : base(device, liveDevice, sympholightRdmManager)
        {
            // One default buffer per port with 512 slots each; they stay all zero until
            // SetDefaultDmxData writes into them.
            _defaultDmxData = new byte[2][];
            for (var i = 0; i < _defaultDmxData.Length; i++)
                _defaultDmxData[i] = new byte[512];
            _liveDevice = liveDevice;
            _tiUsbManager = tiUsbManager;
            // The COM interface is read once here, and ScheduleUpdate refuses every frame when it
            // was null at construction.
            _comInterface = _tiUsbManager.ComInterface;
            _scheduler = scheduler;
            _rdmScheduler = rdmScheduler;
            // Binds the RDM scheduler to this device's handle and routes its replies into
            // OnRdmDataReceived before the device is registered with the manager.
            _rdmScheduler.TargetHandle = liveDevice.Handle;
            _rdmScheduler.RdmDataReceived += OnRdmDataReceived;
            // UniqueId has only a getter, so this value is fixed for the lifetime of the
            // interface.
            UniqueId = new RdmUniqueId(0x453A);
            _tiUsbManager.RegisterSystemDevice(device, liveDevice);
        }

        /// <inheritdoc />
        protected override void OnDispose()
        {
            _tiUsbManager.UnRegisterSystemDevice(Device);
        }

        /// <inheritdoc />
        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            if (dmxData == null)
                return;
            // Copies at most two arrays and at most 512 bytes each; a 100-byte source overwrites
            // slots 0..99 and leaves the rest of that default unchanged.
            for (int i = 0, n = Math.Min(dmxData.Length, _defaultDmxData.Length); i < n; i++)
            {
                // A null entry keeps that port's previous default instead of clearing it.
                if(dmxData[i] != null)
                    Buffer.BlockCopy(dmxData[i], 0, _defaultDmxData[i], 0, Math.Min(dmxData[i].Length, _defaultDmxData[i].Length));
            }
        }

        /// <inheritdoc />
        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
        {
            // portMapping needs at least two entries: entry 0 selects the universe for the first
            // port and entry 1 for the second.
            if (_comInterface == null || portMapping.Length < 2)
                return false;
            byte[] dmxBuffer1 = null;
            byte[] dmxBuffer2 = null;
            byte startByte1 = 0;
            byte startByte2 = 0;
            // A mapping index that is negative or past the end of dmxData leaves the buffer null,
            // so that port gets its default data with start byte 0.
            int ptIdx1 = portMapping[0];
            int ptIdx2 = portMapping[1];
            if (ptIdx1 >= 0 && ptIdx1 < dmxData.Length)
            {
                dmxBuffer1 = dmxData[ptIdx1];
                startByte1 = startBytes[ptIdx1];
            }
            // This also catches an in-range index whose dmxData entry is null; that port keeps the
            // start byte read from startBytes.
            if (dmxBuffer1 == null)
                dmxBuffer1 = _defaultDmxData[0];
            if (ptIdx2 >= 0 && ptIdx2 < dmxData.Length)
            {
                dmxBuffer2 = dmxData[ptIdx2];
                startByte2 = startBytes[ptIdx2];
            }
            if (dmxBuffer2 == null)
                dmxBuffer2 = _defaultDmxData[1];
            // The window opens 3500 µs and closes 1000 µs before outputTime, e.g. outputTime
            // 100000 gives earliest 96500 and deadline 99000; false comes back when the scheduler
            // is disabled or out of pooled buffers.
            return _scheduler.ScheduleDmxData(outputTime - 1000 - 2500, outputTime - 1000, _liveDevice.Handle, dmxBuffer1, dmxBuffer2, startByte1, startByte2);
        }

        /// <inheritdoc />
        public override void SendRdmRequest(RdmRequest request)
        {
            _rdmScheduler.QueueRdmRequest(request, _liveDevice.Handle);
        }

        /// <inheritdoc />
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute) { }

        /// <inheritdoc />
        public override RdmUniqueId UniqueId { get; }

        /// <summary>
        /// A null payload is dropped, and nothing reaches the base class for it.
        /// </summary>
        private void OnRdmDataReceived(object sender, RdmDataReceivedEventArgs e)
        {
            var buffer = e.PayloadBytes;
            if (buffer != null)
            {
                try 
                {
                    // The datagram length must fit in a ushort; a payload over 65535 bytes throws
                    // OverflowException, which is caught so that reply is dropped silently.
                    var bufferLen = Convert.ToUInt16(buffer.Length);
                    base.OnRdmDataReceived(new Torverex.Devices.Rdm.DumRdmController.RdmDatagram(e.PortIdx, buffer, e.PacketId, bufferLen));
                }
                catch(OverflowException) { }
            }
        }
    }
}
