/*
 * Answer that hands a batch of dry-contact frames, collected by a poll, to the manager's
 * RaiseFrames when it is notified; an empty batch or a null manager raises nothing.
 */
using System.Collections.Generic;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Internal
{
    internal sealed class TiUsbDryContactAnswer : TiUsbManagerComAnswer
    {
        /*
         * Fields Declaration
         */
        private readonly TiUsbManager _manager;

        private readonly List<TiUsbManager.DryContactFrame> _frames;
        /*
         * Constructor
         */
        public TiUsbDryContactAnswer(TiUsbManager manager , List<TiUsbManager.DryContactFrame> frames)
        {
            // The list is kept as given, not copied.
            _frames = frames;
            _manager = manager;
        }

        /*
         * Push updates to DryContact peripherals
         */
        internal override void NotifyAnswer()
        {
            if (_frames.Count > 0)
            {
                _manager?.RaiseFrames(_frames);
            }
        }
    }
}
