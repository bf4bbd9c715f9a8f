/*
 * Tracks six digital inputs of a TiUsb device and raises one change event per input.
 * SetDigitalInputValues stores each new bitfield, compares it with the previous one, and fires
 * DigitalInputChanged for each of the low six bits that differ.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Log4Net = log4net.ILog;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class TiUsbDigitalInputInterface : ITiUsbDigitalInputInterface
    {
        private int _bitfield;
        private bool _hasReadFirstValue;

        private readonly ISystemDevice _systemDevice;
        private readonly ILiveDevice _liveDevice;

        private EventHandler<DigitalInputChangedEventArgs> _digitalInputChanged;

        public ISystemDevice Device => _systemDevice;

        public ILiveDevice LiveInterface => _liveDevice;

        public int InputCount => 6;

        public int Bitmask => _bitfield;

        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged
        {
            add => _digitalInputChanged += value;
            remove => _digitalInputChanged -= value;
        }

        public TiUsbDigitalInputInterface(ISystemDevice systemDevice, ILiveLceInterface<string> liveDevice)
        {
            _systemDevice = systemDevice;
            _liveDevice = liveDevice;
            _hasReadFirstValue = false;
        }

        public void SetDigitalInputValues(int key, int bitfield)
        {
            // Until a value has been reported, int.MaxValue marks every bit, so all six inputs are
            // reported. After that, XOR marks only changed bits: 0b000101 ^ 0b000100 = 0b000001
            // reports input 0 only.
            var diffBits = _hasReadFirstValue ? (_bitfield ^ bitfield) : int.MaxValue;

            _bitfield = bitfield;

            if (_digitalInputChanged == null)
            {
                return;
            }

            // This is set only once a handler exists, so updates that arrive before anyone
            // subscribes do not use up the initial full report.
            _hasReadFirstValue = true;

            for (var i = 0; i < InputCount; i++)
            {
                if ((diffBits & 0x01) == 0x01)
                {
                    // The event carries the input index and its value, 0 or 1, read from the
                    // lowest bit after shifting.
                    _digitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(i, bitfield & 0x01));
                }

                bitfield >>= 1;
                diffBits >>= 1;
            }
        }
    }
}
