/*
 * Holds one RDM request together with the discovery port that sends it, its parameter id and its
 * retry settings, all fixed at construction except the retry counter, which only code in the same
 * assembly can change.
 */
using System;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Embedded.Rdm.Data;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Embedded.Rdm.ServiceManagement
{
    internal sealed class EmbeddedDeviceRequestImpl
    {
        #region Fields


        private readonly int m_waitForResultExpiringTime;
        private int m_retryCounter;
        private readonly int m_retryMax;
        private readonly bool m_retryEnabled;
        private readonly EmbeddedRdmRequest m_request;
        private readonly RdmDeviceDiscoveryImplementation m_physicalPort;
        private readonly RdmParameterId m_parameterId;

        #endregion

        #region Constructor

        /// <summary>
        /// currentNumberOfRetries seeds both the counter and the maximum and enables retries only
        /// when above zero. For example, 3 gives RetryCounter 3, RetryMax 3 and RetryEnabled true,
        /// while 0 or a negative value turns retries off. retryTime defaults to 150 and is exposed
        /// unchanged as ExpiringTime.
        /// </summary>
        public EmbeddedDeviceRequestImpl(EmbeddedRdmRequest request, RdmDeviceDiscoveryImplementation physicalPort, RdmParameterId parameterId, int currentNumberOfRetries, int retryTime = 150)
        {
            // Only the port is checked for null; the request is stored as given.
            if (physicalPort == null)
            {
                throw new ArgumentNullException(@"physicalPort");
            }

            m_request = request;
            m_physicalPort = physicalPort;
            m_parameterId = parameterId;
            RetryCounter = currentNumberOfRetries;
            m_retryMax = currentNumberOfRetries;
            m_retryEnabled = currentNumberOfRetries > 0;
            m_waitForResultExpiringTime = retryTime;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Reads the broadcast flag through the request's nested structures on every access, so
        /// Request must be non-null when this is read.
        /// </summary>
        public bool IsBroadcast => m_request.RequestStruct.RdmRequestStruct.IsBroadcast();

        public int ExpiringTime => m_waitForResultExpiringTime;
        public int RetryCounter
        {
            get => m_retryCounter;
            internal set => m_retryCounter = value;
        }
        public int RetryMax => m_retryMax;
        public bool RetryEnabled => m_retryEnabled;
        public EmbeddedRdmRequest Request => m_request;
        public RdmDeviceDiscoveryImplementation PortDevice => m_physicalPort;
        public RdmParameterId ParameterId => m_parameterId;


        #endregion
    }
}
