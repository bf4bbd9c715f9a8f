/*
 * Poll job that reads every pending dry-contact update for one port and input of a TiUsb target
 * and posts them together as one TiUsbDryContactAnswer.
 */
using System.Collections.Generic;
using Torverex.Devices.Interfaces.Internal;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Internal
{
    internal sealed class TiUsbPollDryContactFrame : TiUsbPollComAnswer
    {
        /*
         * Fields Declaration
         */
        private readonly TiUsbManager _manager;

        private ulong _targetHandle;

        private readonly byte _inputId;
        private readonly byte _portId;


        public TiUsbPollDryContactFrame(TiUsbManager manager, ulong tragetHandle, byte portId, byte inputId)
        {
            _manager = manager;
            _inputId = inputId;
            _targetHandle = tragetHandle;
            _portId = portId;

        }
        internal override void PollTargetIo(TiUsbManager manager)
        {
            var answers = new List<TiUsbManager.DryContactFrame>();
            var inputData = 0;
            var frameId = 0u;

            var portData = (ushort)0;
            //Retrieves Virtual DryContact I/Os
            manager.ComInterface.DevGetDryContactIo(ref _targetHandle , _portId , _inputId, out inputData, out portData, out frameId);
            // Reads repeat until a call returns inputData 0. Each nonzero read adds one frame with
            // that read's port data and frame id, and the final zero read adds nothing.
            while (inputData != 0)
            {
                answers.Add(new TiUsbManager.DryContactFrame(_targetHandle, portData, frameId));
                manager.ComInterface.DevGetDryContactIo(ref _targetHandle, _portId, _inputId, out inputData, out portData, out frameId);
            }
            if (answers.Count > 0)
            {
                // The answer is bound to the manager given at construction, while the reads use
                // the manager passed to this call; nothing is posted when no update was pending.
                manager.SetAnswer(new TiUsbDryContactAnswer(_manager, answers));
            }
        }
    }
}
