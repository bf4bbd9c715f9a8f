/*
 * Drives a two-port TiUsb device for DMX output and RDM. DMX frames are mapped from the caller's
 * universes onto the device's two ports, falling back to stored default data, and handed to the
 * UnicastScheduler with timing derived from the output time. RDM frames go out through the
 * TiUsbRdmScheduler, and its received data comes back through OnRdmDataReceived as RdmAnswer
 * objects for the base class. The constructor allocates an RDM channel on the manager, and
 * ReleaseManagedResources releases it.
 */
using SympholightCore.TiUsb.Interop;
using System;
using static System.Buffer;
using System.Collections.Concurrent;
using static System.Math;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.TiUsb;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Interfaces.Internal
{
    internal sealed class TiUsbLceInterface : DmxRdmInterfaceBase
    {
        private readonly byte[][] _dmxDefaultValues;

        private readonly ITorverexTiUsbCom _torverexTiUsbCom;

        private readonly LiveLceInterface _liveLceInterface;

        private readonly TiUsbManager _manager;

        private readonly UnicastScheduler _scheduler;

        private readonly TiUsbRdmScheduler _rdmScheduler;

        private readonly RdmUniqueId _uniqueId;

        internal TiUsbLceInterface(
            ISystemDevice systemDevice,
            LiveLceInterface liveLceInterface,
            TiUsbManager manager,
            UnicastScheduler unicastScheduler,
            SympholightRdmManager sympholightRdmManager,
            TiUsbRdmScheduler rdmScheduler)
            : base(systemDevice, liveLceInterface, sympholightRdmManager)
        {
            // One 512-byte default buffer per port, all zero until SetDefaultDmxData fills them.
            _dmxDefaultValues = new byte[2][];
            for (var x = 0; x < _dmxDefaultValues.Length; x++)
            {
                _dmxDefaultValues[x] = new byte[512];
            }

            _liveLceInterface = liveLceInterface;
            _manager = manager;
            _torverexTiUsbCom = _manager.ComInterface;
            _scheduler = unicastScheduler;
            _rdmScheduler = rdmScheduler;
            // Points the RDM scheduler at this device's handle and subscribes to its received
            // data, so answers reach OnRdmDataReceived.
            _rdmScheduler.TargetHandle = liveLceInterface.Handle;
            _rdmScheduler.RdmDataReceived += OnRdmDataReceived;
            _uniqueId = new RdmUniqueId((ushort)0x453A);
            _manager.AllocateRdmChannel(systemDevice, liveLceInterface);
        }

        protected override void ReleaseManagedResources()
        {
            _manager.ReleaseRdmChannel(Device);
        }

        public override RdmUniqueId UniqueId => _uniqueId;

        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            if (dmxData == null)
            {
                return;
            }

            // Copies at most two universes and at most 512 bytes of each. Null entries are
            // skipped, and a shorter array overwrites only its leading bytes, leaving the rest of
            // the old defaults in place.
            for (int x = 0, len = Min(dmxData.Length, _dmxDefaultValues.Length); x < len; x++)
            {
                if (dmxData[x] != null)
                {
                    BlockCopy(dmxData[x], 0, _dmxDefaultValues[x], 0, Min(dmxData[x].Length, _dmxDefaultValues[x].Length));
                }
            }
        }

        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
        {
            // Fails without scheduling when there is no com interface or fewer than two port
            // mappings.
            if (_torverexTiUsbCom == null || portMapping.Length < 2)
            {
                return false;
            }

            byte[] data0 = null;
            byte[] data1 = null;

            byte start0 = 0;
            byte start1 = 0;

            // portMapping[0] and [1] pick which of the caller's universes feed port 0 and port 1.
            // An index outside dmxData sends that port's default data with start byte 0. A null
            // universe at a valid index also sends default data, but keeps that index's start
            // byte.
            var port1 = portMapping[0];
            var port2 = portMapping[1];
            if (port1 >= 0 && port1 < dmxData.Length)
            {
                data0 = dmxData[port1];
                start0 = startBytes[port1];
            }
            if (data0 == null)
            {
                // Just send the default data
                data0 = _dmxDefaultValues[0];
            }
            if (port2 >= 0 && port2 < dmxData.Length)
            {
                data1 = dmxData[port2];
                start1 = startBytes[port2];
            }
            if (data1 == null)
            {
                // Just send the default data
                data1 = _dmxDefaultValues[1];
            }
            // Times are in microseconds: the job becomes due 3.5 ms before outputTime and is
            // dropped once the point 1 ms before outputTime has passed. For example, outputTime
            // 100000 gives a due time of 96500 and a deadline of 99000.
            return
                _scheduler.ScheduleUpdate(
                outputTime - 1000 - 2500,
                outputTime - 1000,
                _liveLceInterface.Handle,
                data0,
                data1,
                start0,
                start1);
        }

        public override void RdmSend(RdmFrame frame)
        {
            // Passes this device's handle with every frame, so the RDM scheduler targets this
            // device.
            _rdmScheduler.EnqueueFrame(frame, _liveLceInterface.Handle);
        }

        #region Bus Interface updates
        public override void UpdateFromBusInterface(AttributeAccessorBase attribute)
        {
        }
        #endregion

        #region TORVEREX TiUsb RDM management

        #region Event handlers
        private void OnRdmDataReceived(object sender, RdmDataReceivedEventArgs e)
        {
            var bytes = e.PayloadBytes;

            if (bytes == null)
            {
                return;
            }

            try
            {
                // Payloads longer than 65535 bytes throw OverflowException here and are dropped.
                var length = Convert.ToUInt16(bytes.Length);

                OnRdmAnswer(new RdmAnswer(e.PacketId, length, e.PortIdx, bytes));
            }
            catch (OverflowException)
            {
                //Do nothing
            }
        }
        #endregion

        #endregion
    }
}
