namespace Torverex.Devices.Rdm.RdmRequests
{
  using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
  using Torverex.Devices.Rdm.Logic;
  using Torverex.Devices.Rdm.Structs;

  internal abstract class RdmAbstractRequest
  {
    /// <summary>
    /// The RDM port device that has the UID to use for the requests
    /// </summary>
    protected readonly RdmPortDevice _portDevice;

    /// <summary>
    /// Gets the source ID to build the request.
    /// </summary>
    protected RdmRawUniqueId SourceId { get; }

    protected RdmAbstractRequest(RdmPortDevice portDevice)
    {
      _portDevice = portDevice;

      byte[] deviceId = new byte[4];
      byte[] manufacturerId = new byte[2];

      ByteConversion.GetBytes(_portDevice.UniqueId.DeviceId, deviceId, 4);
      ByteConversion.GetBytes(_portDevice.UniqueId.ManufacturerId, manufacturerId, 2);

      SourceId = new RdmRawUniqueId
      {
        DeviceID = deviceId,
        ManufacturerID = manufacturerId
      };
    }

    /// <summary>
    /// Builds an RDM request
    /// </summary>
    /// <param name="uid">The destination UID address</param>
    /// <param name="payload">The payload data of the request</param>
    /// <param name="requestTypeEnum">The RDM class parameter as uint</param>
    /// <param name="subDeviceIndex">the sub device index</param>
    /// <returns>an RDM request struct</returns>
    public abstract RdmRequest BuildRequest(RdmUniqueId? uid = null, byte[] payload = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0);
  }
}
