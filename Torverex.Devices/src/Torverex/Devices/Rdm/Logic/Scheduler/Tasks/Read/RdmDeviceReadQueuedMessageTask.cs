/*
 * Sends a GET for queued messages to a device, with the status type as a one-byte payload,
 * optionally holding back until a delay after the task's creation has passed. CanExecute gates
 * Run, so an early Run returns false without sending.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read
{
    internal sealed class RdmDeviceReadQueuedMessageTask : RdmDeviceSchedulerTaskBase
    {
        /// <summary>
        /// Creation time in microseconds, taken when the instance is built; the delay is measured
        /// from here.
        /// </summary>
        private readonly long _creationTime = HighResolutionCounter.Microseconds;
        private readonly long _delay;

        public RdmDeviceReadQueuedMessageTask(RdmIdentifier identifier, RdmPortDevice port,
            RdmStatusMessageType statusMessageType, int delay = 0) : base(identifier, port,
            RdmParameterId.QueuedMesssage)
        {
            // A status type of None is rejected at construction.
            if (statusMessageType == RdmStatusMessageType.None)
            {
                throw new ArgumentException("Status type NONE is not allowed for queued messages", nameof(statusMessageType));
            }
            this.StatusType = statusMessageType;
            // The delay is multiplied by 1000 to compare against the microsecond counter; a delay
            // of 200 becomes 200000 µs.
            this._delay = delay * 1000;
        }

        public override bool CanExecute =>
            this._delay == 0 || HighResolutionCounter.Microseconds >= this._creationTime + this._delay;

        public RdmStatusMessageType StatusType { get; }

        public override bool Run()
        {
            if (!CanExecute)
            {
                return false;
            }

            try
            {
                // The sub-device is always 0 here, whatever the identifier holds.
                RdmRequestHelper.SendBytePayloadGetParameterRequest(this.Identifier.RdmUniqueId, this.Port,
                    (ushort) this.ParameterId, new[] {(byte) this.StatusType}, 0);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
