namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The licence response with the DMX and automation credits shared.
    /// </summary>
    public class ENetSympholightShareLicenseResponseWithCredits : ENetSympholightShareLicenseResponse
    {
        public int DmxCredits;
        public int AutomationCredits;
    }
}
