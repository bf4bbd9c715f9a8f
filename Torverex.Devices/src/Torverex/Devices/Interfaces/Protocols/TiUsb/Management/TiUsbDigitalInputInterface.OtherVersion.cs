/*
 * Digital input interface that turns a bitfield of input states into per-input change events. The
 * system device and live interface are stored as given. SetDigitalInputValues saves the new
 * bitfield and compares it with the previous one. It then raises DigitalInputChanged once for each
 * of the six low bits that differ, lowest bit first. Until the first call made while a subscriber
 * is attached, every input counts as changed.
 */
using System;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Digital input interface used to provide integration between Sympholight LCE and system devices.
    /// </summary>
    public class TiUsbDigitalInputInterface : IDigitalInputInterface, IFunctionalInterface
    {
        private readonly ISystemDevice device;
        private readonly LiveDevice liveDevice;
        /// <summary>
        /// Stays false until a call happens while a subscriber is attached, so the first reported
        /// call announces every input.
        /// </summary>
        private bool hasValues;
        private EventHandler<DigitalInputChangedEventArgs> digitalInputChanged;
        private int bitmask;

        public TiUsbDigitalInputInterface(ISystemDevice systemDevice, LiveLceInterface liveDevice)
        {
            this.device = systemDevice;
            this.liveDevice = liveDevice;
            this.hasValues = false;
        }

        public ISystemDevice Device => this.device;

        /// <summary>
        /// The explicit interface member returns the same object as the public LiveInterface
        /// property.
        /// </summary>
        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface.LiveInterface => LiveInterface;
        public LiveDevice LiveInterface => this.liveDevice;

        /// <summary>
        /// The count of digital inputs associated with this interface. In the case of the Sympholight LCE, the
        /// Sympholight LCE supports 6 digital inputs.
        /// </summary>
        public int InputCount => 6;

        public int Bitmask => this.bitmask;

        /// <summary>
        /// Called when the digital input interface detects a change.
        /// </summary>
        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged
        {
            // Lock-free add: retries Delegate.Combine until CompareExchange finds the field
            // unchanged since it was read.
            add
            {
                var onDigitalInputChanged = this.digitalInputChanged;
                EventHandler<DigitalInputChangedEventArgs> previous;
                do
                {
                    previous = onDigitalInputChanged;
                    var combined = (EventHandler<DigitalInputChangedEventArgs>)Delegate.Combine(previous, value);
                    onDigitalInputChanged = System.Threading.Interlocked.CompareExchange(ref this.digitalInputChanged, combined, previous);
                } while (onDigitalInputChanged != previous);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                var onDigitalInputChanged = this.digitalInputChanged;
                EventHandler<DigitalInputChangedEventArgs> previous;
                do
                {
                    previous = onDigitalInputChanged;
                    var combined = (EventHandler<DigitalInputChangedEventArgs>)Delegate.Remove(previous, value);
                    onDigitalInputChanged = System.Threading.Interlocked.CompareExchange(ref this.digitalInputChanged, combined, previous);
                } while (onDigitalInputChanged != previous);
            }
        }

        public void SetDigitalInputValues(int key, int bitfield)
        {
            // int.MaxValue sets bits 0 to 5, so every input is reported on the first call.
            var changed = this.hasValues ? (this.bitmask ^ bitfield) : int.MaxValue;

            // The bitfield is stored before the subscriber check, so Bitmask stays current even
            // when nobody listens.
            this.bitmask = bitfield;

            // With no subscribers, hasValues remains false, so the first call after subscribing
            // still reports all inputs.
            if (this.digitalInputChanged == null)
            {
                return;
            }

            this.hasValues = true;
            // Example: previous 0b101 and new 0b110 give changed 0b011, so input 0 is reported
            // with value 0 and input 1 with value 1. Bits above the sixth are ignored.
            for (var input = 0; input < this.InputCount; input++)
            {
                if ((changed & 0x1) == 1)
                {
                    // Handlers run synchronously on the caller's thread, and each receives the
                    // input index and a value of 0 or 1.
                    this.digitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(input, bitfield & 0x1));
                }

                bitfield >>= 1;
                changed >>= 1;
            }
        }
    }
}
