/*
 * Polls the device's dry-contact IO through the ComInterface of the manager given to Execute. Each
 * nonzero reply becomes one DigitalInputState, and the collected states are queued back as a
 * DevGetDryContactIoComAnswer for the manager that built this command.
 */
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevGetDryContactIoComCommand : TiUsbManagerComCommand
    {
        private readonly TiUsbManager _dryContactThread;
        private readonly byte _device;
        private readonly byte _type;
        /// <summary>
        /// The handle is not readonly because DevGetDryContactIo takes it by ref. Later calls and
        /// each stored state use whatever value the previous call left in it.
        /// </summary>
        private ulong _handle;

        public DevGetDryContactIoComCommand(TiUsbManager dryContactThread, ulong handle, byte device, byte type)
        {
            _dryContactThread = dryContactThread;
            _type = type;
            _device = device;
            _handle = handle;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            int dryContactValue = 0;
            ushort dryContactKey = 0;
            uint dryContactBitfield = 0;
            var values = new List<TiUsbManager.DigitalInputState>();

            comUsbManager.ComInterface.DevGetDryContactIo(ref _handle, _device, _type, out dryContactValue, out dryContactKey, out dryContactBitfield);
            // Polling stops at the first reply whose value is zero. For example, three nonzero
            // replies followed by a zero produce three states.
            while (dryContactValue != 0)
            {
                values.Add(new TiUsbManager.DigitalInputState(_handle, dryContactKey, dryContactBitfield));
                comUsbManager.ComInterface.DevGetDryContactIo(ref _handle, _device, _type, out dryContactValue, out dryContactKey, out dryContactBitfield);
            }

            // If the very first reply is zero, no answer is queued.
            if (values.Count > 0)
            {
                comUsbManager.EnqueueComAnswer(new DevGetDryContactIoComAnswer(_dryContactThread, values));
            }
        }
    }
}
