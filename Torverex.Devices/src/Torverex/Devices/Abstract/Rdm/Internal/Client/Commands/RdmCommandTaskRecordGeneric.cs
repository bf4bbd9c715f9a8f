/*
 * Sends a request whose payload is one struct value, addressed to the identifier's sub-device. The
 * convenience factory uses it for capture-preset, preset-playback and lock-state records. A send
 * exception returns false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskRecordGeneric<T> : RdmCommandTaskReadEntryBase<T> where T : struct
    {
        public RdmCommandTaskRecordGeneric(RdmIdentifier subDeviceIdentifier, RdmPortContext context, RdmParameterId parameterId, T value)
            : base(subDeviceIdentifier, context, parameterId, value)
        {
        }

        public override bool ExecuteCommand()
        {
            try
            {
                RdmRequestSender.SendReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, Values[0], Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
