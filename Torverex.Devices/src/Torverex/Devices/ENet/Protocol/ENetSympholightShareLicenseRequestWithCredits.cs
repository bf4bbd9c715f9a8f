namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The licence request with the DMX and automation credits asked for.
    /// </summary>
    public class ENetSympholightShareLicenseRequestWithCredits : ENetSympholightShareLicenseRequest
    {
        public int DmxCredits;
        public int AutomationCredits;
    }
}
