/*
 * Requests a queued message of one status type, optionally holding the request back until a delay
 * measured from the task's creation has passed.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskReadQueuedMessage : RdmCommandTask
    {
        /// <summary>
        /// Creation time in microseconds; IsExecAllowed measures the delay from this value.
        /// </summary>
        private readonly long m_Timestamp = HighResolutionCounter.Microseconds;

        private readonly long m_TimeoutInUs;

        private readonly RdmStatusMessageType m_StatusType;

        public override bool IsExecAllowed
        {
            get
            {
                if (m_TimeoutInUs != 0)
                {
                    // Example: timeoutInMs 200 gives 200000 µs, so execution is allowed once the
                    // counter reaches creation time plus 200000; a timeout of 0 always allows it.
                    return HighResolutionCounter.Microseconds >= m_Timestamp + m_TimeoutInUs;
                }
                return true;
            }
        }

        public RdmStatusMessageType StatusType => m_StatusType;

        public RdmCommandTaskReadQueuedMessage(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmStatusMessageType statusType, int timeoutInMs = 0)
            : base(subDeviceIdentifier, context, RdmParameterId.QueuedMesssage)
        {
            if (statusType == RdmStatusMessageType.None)
            {
                // None cannot be requested; any other value is sent as the single payload byte.
                throw new ArgumentException("Cannot request Status type \"None\"", "statusType");
            }
            m_StatusType = statusType;
            m_TimeoutInUs = timeoutInMs * 1000;
        }

        public override bool ExecuteCommand()
        {
            if (!IsExecAllowed)
            {
                return false;
            }
            try
            {
                // Sub-device index 0 is sent here, not Identifier.SubDeviceIndex.
                RdmRequestSender.SendReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, new byte[1] { (byte)StatusType }, 0);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
