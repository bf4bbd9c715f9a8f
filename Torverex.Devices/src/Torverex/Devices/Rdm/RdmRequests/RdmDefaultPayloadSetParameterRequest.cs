namespace Torverex.Devices.Rdm.RdmRequests
{
  using System;
  using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
  using Torverex.Devices.Rdm.Enum;
  using Torverex.Devices.Rdm.Logic;
  using Torverex.Devices.Rdm.Structs;

  internal class RdmDefaultPayloadSetParameterRequest : RdmAbstractRequest
  {
    public RdmDefaultPayloadSetParameterRequest(RdmPortDevice portDevice)
      : base (portDevice)
    { }

    public override RdmRequest BuildRequest(RdmUniqueId? uid = null, byte[] payload = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
    {
      if (!uid.HasValue)
      {
        throw new ArgumentNullException("uid", "The parameter was null.");
      }

      if (!requestTypeEnum.HasValue)
      {
        throw new ArgumentNullException("requestTypeEnum", "The parameter was null.");
      }

      if (payload == null || payload.Length > 231)
      {
        throw new ArgumentNullException("payload", "The parameter was null.");
      }

      return new RdmRequest(
        1,
        new RdmRawUniqueId(uid.Value),
        SourceId,
        _portDevice.TransactionNumber,
        0,
        subDeviceIndex,
        RdmCommandClass.Set,
        (RdmParameterId)requestTypeEnum.Value,
        (byte)payload.Length,
        payload,
        _portDevice.PortId,
        _portDevice.PortId,
        new[] { RdmCommandClass.Timeout, RdmCommandClass.SetResponse },
        _portDevice.RdmControllerDevice.PacketId);
    }
  }
}
