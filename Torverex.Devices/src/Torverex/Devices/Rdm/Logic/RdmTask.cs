using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Is the description of a task for transmission in Rdm
    /// </summary>
    internal sealed class RdmTask
    {
        /// <summary>
        /// Expiring time for the execution of this task
        /// </summary>
        private readonly int _expiringTime;

        /// <summary>
        /// Maximum number of retries
        /// </summary>
        private readonly int _maxRetries;

        /// <summary>
        /// Initializes a new task for Rdm transmission
        /// </summary>
        /// <param name="request">Request to be transmitted</param>
        /// <param name="device">Device to be handled</param>
        /// <param name="rdmParameterId">RDM parameter id</param>
        /// <param name="rdmRetryCounter">number of retries; retries are enabled if greater than zero</param>
        /// <param name="expireTime">time in ms until the task expires.</param>
        public RdmTask(RdmRequest request, RdmPort device, RdmParameterId rdmParameterId, int rdmRetryCounter, int expireTime = 500)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Request = request;
            PortDevice = device;
            ParameterId = rdmParameterId;
            // RetryCounter starts at the maximum while _maxRetries keeps the original value, so
            // RetryMax stays fixed whatever is later written to RetryCounter.
            RetryCounter = rdmRetryCounter;
            _maxRetries = rdmRetryCounter;
            // Zero or a negative count disables retries; the expiry defaults to 500 ms, e.g. a
            // task created with 3 retries has RetryMax 3 and RetryEnabled true.
            RetryEnabled = rdmRetryCounter > 0;
            _expiringTime = expireTime;
        }

        /// <summary>
        /// Flag for RDM broadcast responses
        /// </summary>
        public bool IsBroadcast => RdmModelExtensions.IsBroadcast(Request.RequestStruct.Destination);

        /// <summary>
        /// Expiring time for the execution of this task
        /// </summary>
        public int ExpiringTime => _expiringTime;

        /// <summary>
        /// Number of times the task has already been retried
        /// </summary>
        public int RetryCounter { get; internal set; }

        /// <summary>
        /// Maximum number of retries that should be handled via this task
        /// </summary>
        public int RetryMax => _maxRetries;

        /// <summary>
        /// Flag which indicates wether retries are enabled for this task
        /// </summary>
        public bool RetryEnabled { get; }

        /// <summary>
        /// Request
        /// </summary>
        public RdmRequest Request { get; }

        /// <summary>
        /// The port over which the data should be transferred
        /// </summary>
        public RdmPort PortDevice { get; }

        /// <summary>
        /// The target parameter id
        /// </summary>
        public RdmParameterId ParameterId { get; }
    }
}
