/*
 * Holds one queued RDM request together with its creation time in microseconds and the next step
 * to run, which starts as sending the out command.
 */
using Torverex.Devices.Rdm.Structs;
using Torverex.Base.Utils;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using log4net;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    internal class TiUsbRdmRequest
    {
        public NextRdmJob NextJob;
        public readonly RdmRequest RdmRequest;
        public readonly long CreateTimeInMicros;
        /// <summary>
        /// Set by the code driving the request to a counter value in microseconds before which the
        /// next step should not run.
        /// </summary>
        public long WaitUntilForNextJobTimeInMicros;

        public TiUsbRdmRequest(RdmRequest rdmRequest)
        {
            this.RdmRequest = rdmRequest;
            CreateTimeInMicros = HighResolutionCounter.Microseconds;
            NextJob = NextRdmJob.SendRdmOutCommand;
        }

        public enum NextRdmJob
        {
            SendRdmOutCommand,
            ReadRdmInAnswer,
            ResponseAnswerToModel
        }
    }
}
