/*
 * Holds one RDM request together with the port it goes to, its parameter id, a retry budget and an
 * expiry time. It is a simple holder whose only check is that a port is given.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{

    internal sealed class RdmJob
    {
        /// <summary>
        /// retryCounter seeds both RetryCounter and RetryMax, and retries are enabled only above
        /// zero: 3 gives counter 3, max 3, enabled; 0 gives counter 0, disabled.
        /// </summary>
        public RdmJob(RdmRequest request, RdmPortDevice portDevice, RdmParameterId parameterId, int retryCounter, int expiringTime = 500)
        {
            if (portDevice == null) throw new ArgumentNullException(nameof(portDevice));

            Request = request;
            PortDevice = portDevice;
            ParameterId = parameterId;
            RetryCounter = retryCounter;
            RetryMax = retryCounter;
            RetryEnabled = retryCounter > 0;
            ExpiringTime = expiringTime;
        }

        #region Public Properties

        /// <summary>
        /// Derived on each read from the request's destination, not stored.
        /// </summary>
        public bool IsBroadcast => Request.RequestStruct.Destination.IsBroadcast();

        public int ExpiringTime { get; }

        /// <summary>
        /// Only this member is settable inside the assembly, so the counter can change while
        /// RetryMax keeps the starting value.
        /// </summary>
        public int RetryCounter { get; internal set; }

        public int RetryMax { get; }

        public bool RetryEnabled { get; }

        public RdmRequest Request { get; }

        public RdmPortDevice PortDevice { get; }

        public RdmParameterId ParameterId { get; }

        #endregion
    }
}
