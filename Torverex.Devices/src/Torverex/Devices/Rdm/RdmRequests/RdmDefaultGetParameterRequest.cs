namespace Torverex.Devices.Rdm.RdmRequests
{
  using System;
  using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
  using Torverex.Devices.Rdm.Enum;
  using Torverex.Devices.Rdm.Logic;
  using Torverex.Devices.Rdm.Structs;

  internal class RdmDefaultGetParameterRequest : RdmAbstractRequest
  {
    public RdmDefaultGetParameterRequest(RdmPortDevice portDevice)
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

      return new RdmRequest(
        1,
        new RdmRawUniqueId(uid.Value),
        SourceId,
        _portDevice.TransactionNumber,
        0,
        subDeviceIndex,
        RdmCommandClass.Get,
        (RdmParameterId)requestTypeEnum.Value,
        0,
        new byte[0],
        _portDevice.PortId,
        _portDevice.PortId,
        new[] { RdmCommandClass.Timeout, RdmCommandClass.GetResponse },
        _portDevice.RdmControllerDevice.PacketId);
    }
  }
}
