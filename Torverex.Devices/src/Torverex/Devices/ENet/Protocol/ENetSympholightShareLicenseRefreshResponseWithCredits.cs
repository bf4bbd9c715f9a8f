namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The licence refresh response with the DMX and automation credits shared.
    /// </summary>
    public class ENetSympholightShareLicenseRefreshResponseWithCredits : ENetSympholightShareLicenseRefreshResponse
    {
        public int DmxCredits;
        public int AutomationCredits;
    }
}
