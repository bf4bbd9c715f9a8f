/*
 * Sends DMX to an ENet1 device. Each call to ScheduleUpdate is throttled against the last accepted
 * output time. It then resolves every physical port's data through the port mapping, falling back
 * to per-port default buffers, and schedules one staggered DMX frame per port on the remote
 * device. The assistant supplies that device, and FinalizeSendMessage runs after every successful
 * lookup. RDM requests and bus updates are ignored.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.ENet;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX
{
    internal sealed class ENet1DmxInterface : ENetDmxInterface
    {
        #region Fields

        /// <summary>
        /// 1,000,000 / 35 rounds down to 28571, so with the 35 fps note the time values compared
        /// against it are microseconds.
        /// </summary>
        private const long MinDmxUpdateInterval = 28571; //35 fps
        private const long Jitter = 1000;
        private const long SendLatency = 500;
        private const long MinimumSpread = 2500;
        private const long Spread = 3500;
        private const long ProcessingTime = 4500;
        /// <summary>
        /// One 512-byte buffer per port, used whenever the mapping yields no data for that port.
        /// </summary>
        private readonly byte[][] _defaultDmxData;
        private readonly ENet1FunctionalInterfaceAssistant _assistant;
        /// <summary>
        /// Output time of the last update that passed the throttle; it starts at 0.
        /// </summary>
        private long _lastUpdate;

        #endregion

        #region Constructors

        public ENet1DmxInterface(ISystemDevice device, LiveENet1Interface driver, SympholightRdmManager sympholightRdmManager)
            : base(device, driver, sympholightRdmManager)
        {
            // Acquire resources
            _assistant = new ENet1FunctionalInterfaceAssistant(driver);

            // Create references
            UniqueId = new Contracts.Internal.Interfaces.Rdm.RdmUniqueId(0x452A);

            // Allocate dynamic memory
            _defaultDmxData = new byte[NumPorts][];
            for (var i = 0; i < _defaultDmxData.Length; i++)
            {
                _defaultDmxData[i] = new byte[512];
            }
        }

        #endregion

        #region Override OnDispose Method
        protected override void OnDispose()
        {
            _assistant.Dispose();
        }

        #endregion

        #region Implement DmxInterface

        /// <inheritdoc />
        public override Contracts.Internal.Interfaces.Rdm.RdmUniqueId UniqueId { get; }

        /// <inheritdoc />
        public override void SetDefaultDmxData(byte[][] dmxData)
        {
            // A null array is ignored and the defaults stay as they were.
            if (dmxData == null)
            {
                return;
            }

            // Only ports present in both arrays are copied, and each copy stops at the shorter
            // buffer: a 300-byte input overwrites bytes 0 to 299 and leaves 300 to 511 unchanged.
            for (int i = 0, n = Math.Min(dmxData.Length, _defaultDmxData.Length); i < n; i++)
            {
                if (dmxData[i] != null)
                {
                    Buffer.BlockCopy(dmxData[i], 0, _defaultDmxData[i], 0, Math.Min(dmxData[i].Length, _defaultDmxData[i].Length));
                }
            }
        }

        /// <inheritdoc />
        public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
        {
            // Check if enough time has elapsed since last DMX update was sent.
            if (outputTime - _lastUpdate < MinDmxUpdateInterval)
            {
                // A throttled call reports success although nothing is scheduled.
                return true;
            }

            // Recorded before the mapping check and device lookup, so a call that later returns
            // false still starts a new interval.
            _lastUpdate = outputTime;

            var numPorts = NumPorts;

            if (portMapping.Length != numPorts)
            {
                return false;
            }

            // Get an instance of this device.
            var managedDevice = _assistant.RequestRemoteDevice();

            // Without a device the method returns false and FinalizeSendMessage is not called.
            if (managedDevice != null)
            {
                try
                {
                    if (managedDevice.IsConnected)
                    {
                        // The ports are spread back from outputTime. With 2 ports, port 0 goes at
                        // outputTime - 8500 and port 1 at outputTime - 5000, ending ProcessingTime
                        // + SendLatency before output.
                        var localTime = outputTime - ProcessingTime - SendLatency - Spread * (numPorts - 1);

                        for (int i = 0; i < numPorts; i++)
                        {
                            byte[] data = null;
                            var outputIndex = portMapping[i];

                            // A negative or out-of-range mapping uses the port's default buffer.
                            if (outputIndex >= 0 && outputIndex < dmxData.Length)
                            {
                                data = dmxData[outputIndex];
                            }

                            if (data == null)
                            {
                                data = _defaultDmxData[i];
                            }

                            var startCode = outputIndex >= 0 && outputIndex < startBytes.Length ? startBytes[outputIndex] : (byte)0;

                            // Each frame has a window from localTime - Jitter to localTime and
                            // carries only the low byte of frameId.
                            managedDevice.ScheduleDmx(i, startCode, data, localTime - Jitter, localTime, (byte)(frameId & 0xFF));
                            localTime += Spread;
                        }

                        return true;
                    }
                }
                finally
                {
                    // Runs whether or not the device was connected; a disconnected device falls
                    // through to return false.
                    _assistant.FinalizeSendMessage();
                }
            }

            return false;
        }

        /// <inheritdoc />
        public override void SendRdmRequest(RdmRequest request)
        {
            // No-op
        }

        /// <inheritdoc />
        public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
        {
            // No-op
        }

        #endregion
    }
}
