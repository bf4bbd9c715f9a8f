namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Extensions for <see cref="ECubeSensorUnit"/>.
    /// </summary>
    public static class ECubeSensorUnitExtensions
    {
        /// <summary>
        /// The unit's symbol; empty for None and Count.
        /// </summary>
        public static string ToUnitString(this ECubeSensorUnit unit)
        {
            switch (unit)
            {
                case ECubeSensorUnit.DegreeCentigrade: return "°C";
                case ECubeSensorUnit.Percent: return "%";
                case ECubeSensorUnit.Lux: return "lx";
                case ECubeSensorUnit.Watt: return "W";
                case ECubeSensorUnit.Joule: return "J";
                default: return string.Empty;
            }
        }
    }
}
