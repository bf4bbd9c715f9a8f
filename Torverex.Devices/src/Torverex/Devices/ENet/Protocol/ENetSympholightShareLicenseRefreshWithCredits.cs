namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The licence refresh with the DMX and automation credits asked for.
    /// </summary>
    public class ENetSympholightShareLicenseRefreshWithCredits : ENetSympholightShareLicenseRefresh
    {
        public int DmxCredits;
        public int AutomationCredits;
    }
}
