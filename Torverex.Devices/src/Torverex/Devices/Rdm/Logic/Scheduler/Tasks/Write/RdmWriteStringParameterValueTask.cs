/*
 * Writes one ASCII string value to a device parameter with a SET request, passing an optional
 * maximum length along. Run returns false on any exception from the send.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal sealed class RdmWriteStringParameterValueTask : RdmWriteGenericParameterValueTask<string>
    {
        /// <summary>
        /// Defaults to -1, which the factory also passes when no PackageDataLength attribute
        /// exists.
        /// </summary>
        private readonly int _maxLength;

        public RdmWriteStringParameterValueTask(RdmIdentifier identifier, RdmPortDevice port, RdmParameterId parameterId, string value, int maxLength = -1) : base(identifier, port, parameterId, value)
        {
            _maxLength = maxLength;
        }

        public override bool Run()
        {
            try
            {
                // Values[0] is the single string handed to the base constructor.
                RdmRequestHelper.SendAsciiTextSetParameterRequest(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Values[0], Identifier.SubDeviceIndex, _maxLength);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
