/*
 * Drives a two-port TiUsb DMX device. The constructor points the RDM scheduler at this device's
 * handle, subscribes to its responses and registers the device with the manager; OnDestroy
 * unregisters it. ScheduleUpdate uses portMapping to pick a frame buffer and start byte for each
 * physical port, falling back to the per-port defaults kept by SetDefaultDmxData. It then hands
 * both ports to the output scheduler as one job. RDM requests go to the shared RDM scheduler, and
 * its responses come back as data arrivals.
 */
using System;
using Torverex.Devices.Interfaces.Protocols.TiUsb;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Topology;
using Torverex.Devices.Interfaces.Topology.Addressing;
using Torverex.Devices.Interfaces.Topology.Models;
using Torverex.Devices.Interfaces.Topology.Types;
using SympholightCore.TiUsb.Interop;
using Torverex.Base.Math;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Rdm.RdmRequests;
using log4net;

namespace Torverex.Devices.Drivers.Protocols.TiUsb
{
    /// <summary>
    /// A controller of a TiUsb DMX device.
    /// This device has two output ports.
    /// </summary>
    internal sealed class TiUsbDmxMulticastController : MulticastInterfaceControllerBase
    {
        /// <summary>
        /// The manufacturer id used for the RDM unique id of this device.
        /// </summary>
        private const ushort ManufacturerId = 0x453A;

        /// <summary>
        /// The communication interface for TiUsb devices.
        /// </summary>
        private readonly ITorverexTiUsbCom comInterface;

        /// <summary>
        /// Buffer for the default DMX-512 data.
        /// </summary>
        private readonly byte[][] dmxData;

        /// <summary>
        /// The communication handle for this device.
        /// </summary>
        private readonly TiUsbDeviceInterface tiUsbInterface;

        private readonly TiUsbManager tiUsbManager;
        private readonly TiUsbOutComScheduler tiUsbOutComScheduler;
        /// <summary>
        /// Shared RDM scheduler. The constructor aims it at this device, but any later request that
        /// carries a different nonzero handle re-targets it.
        /// </summary>
        private readonly Torverex.Devices.Interfaces.Protocols.TiUsb.TiUsbRdmScheduler rdmScheduler;

        private readonly RdmUniqueId rdmUniqueId;

        internal TiUsbDmxMulticastController(
            ISystemDevice device,
            TiUsbDeviceInterface deviceInterface,
            TiUsbManager tiUsbDeviceManager,
                    TiUsbOutComScheduler tiUsbOutComScheduler,
            Torverex.Devices.Interfaces.Rdm.SympholightRdmManager rdmManager,
                    Torverex.Devices.Interfaces.Protocols.TiUsb.TiUsbRdmScheduler rdmScheduler)
            : base(device, deviceInterface, rdmManager)
        {
            // One 512-slot default buffer per output port. Each starts zeroed and is used by
            // ScheduleUpdate when a port has no mapped frame.
            dmxData = new byte[2][];
            for (int i = 0; i < dmxData.Length; i++)
            {
                dmxData[i] = new byte[512];
            }

            this.tiUsbInterface = deviceInterface;
            this.tiUsbManager = tiUsbDeviceManager;
            // The com interface is taken from the manager once. While it is null, ScheduleUpdate
            // schedules nothing and returns false.
            this.comInterface = tiUsbManager.ComInterface;
            this.tiUsbOutComScheduler = tiUsbOutComScheduler;
            this.rdmScheduler = rdmScheduler;
            this.rdmScheduler.TargetHandle = deviceInterface.Handle;
            this.rdmScheduler.RdmDataReceived +=
                new EventHandler<Torverex.Devices.Interfaces.Rdm.RdmDataReceivedEventArgs>(this.RdmScheduler_RdmDataReceived);
            this.rdmUniqueId = new RdmUniqueId(ManufacturerId);

            // Register this device at the manager
            tiUsbDeviceManager.OnCreate(device, deviceInterface);
        }

        protected override void OnDestroy()
        {
            // Counterpart of the OnCreate registration made in the constructor.
            this.tiUsbManager.OnDestroy(this.Device);
        }

        public override RdmUniqueId UniqueId
        {
            get
            {
                return this.rdmUniqueId;
            }
        }

        /// <summary>
        /// Sets the default DMX data of this multicast device.
        /// </summary>
        /// <param name="dmxData">The package containing the default DMX data.</param>
        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            if (dmxData == null)
            {
                return;
            }

            // Copy the data of each port into the buffer of that port
            for (int i = 0, n = Math.Min(dmxData.Length, this.dmxData.Length); i < n; i++)
            {
                if (dmxData[i] != null)
                {
                    Buffer.BlockCopy(dmxData[i], 0, this.dmxData[i], 0, Math.Min(dmxData[i].Length, this.dmxData[i].Length));
                }
            }
        }

        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, UInt32 frameId, int[] portMapping)
        {
            // A mapping shorter than two entries cannot assign both physical ports, so nothing is
            // scheduled.
            if (this.comInterface == null || portMapping.Length < 2)
            {
                return false;
            }

            byte[] portZeroData = null;
            byte[] portOneData = null;
            byte portZeroStart = 0x00;
            byte portOneStart = 0x00;
            int portZeroIdx = portMapping[0];
            // portMapping[k] is the index into dmxData for physical port k. Example: mapping {3,
            // 0} sends frame 3 on port 0 and frame 0 on port 1. A negative or out-of-range index
            // keeps start byte 0 and the default buffer.
            int portOneIdx = portMapping[1];
            if (portZeroIdx >= 0 && portZeroIdx < dmxData.Length)
            {
                portZeroData = dmxData[portZeroIdx];
                portZeroStart = startBytes[portZeroIdx];
            }
            // A mapped but null frame still takes its start byte from startBytes, while its data
            // comes from the default buffer.
            if (portZeroData == null)
            {
                portZeroData = this.dmxData[0];
            }
            if (portOneIdx >= 0 && portOneIdx < dmxData.Length)
            {
                portOneData = dmxData[portOneIdx];
                portOneStart = startBytes[portOneIdx];
            }
            if (portOneData == null)
            {
                portOneData = this.dmxData[1];
            }

            // The job may go out between 3500 and 1000 microseconds before outputTime. Example:
            // outputTime 100000 gives a window of 96500 to 99000 on the scheduler's microsecond
            // clock.
            return this.tiUsbOutComScheduler.ScheduleUpdate(outputTime - 1000 - 2500, outputTime - 1000, this.tiUsbInterface.Handle, portZeroData, portOneData, portZeroStart, portOneStart);
        }

        public override void ScheduleRdmRequest(RdmInterfaceRequestBase request)
        {
            // This device's handle is passed along, so the shared scheduler re-targets to this
            // device if it was pointing at another one.
            this.rdmScheduler.QueueRdmRequest(request, this.tiUsbInterface.Handle);
        }

        private void RdmScheduler_RdmDataReceived(object sender, Torverex.Devices.Interfaces.Rdm.RdmDataReceivedEventArgs e)
        {
            byte[] bytes = e.PayloadBytes;
            if (bytes != null)
            {
                try
                {
                    // A payload longer than 65535 bytes makes the conversion throw. The catch then
                    // drops that payload without raising a data arrival.
                    ushort dataLength = Convert.ToUInt16(bytes.Length);
                    OnDataArrival(new MulticastInterfaceDataReceivedEventArgs(e.PortIdx, bytes, e.PacketId, dataLength));
                }
                catch (OverflowException)
                {
                }
            }
        }

        /// <summary>
        /// Applies an update value to this device.
        /// </summary>
        /// <param name="attribute">Attribute which has been updated.</param>
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
        {
        }
    }
}
