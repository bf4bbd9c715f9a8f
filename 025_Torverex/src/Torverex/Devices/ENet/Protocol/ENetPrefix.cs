namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Decimal scale codes, not exponents. Deci = 1 stands for 10^-1, unlike ECubeSensorPrefix,
    /// which stores the exponent.
    /// </summary>
    public enum ENetPrefix : ushort
    {
        None = 0,
        Deci = 1,
        Centi = 2,
        Milli = 3,
        // Named by 037 SystemStatusModule (degrees scaled by 1000); the value is not known from
        // the code and follows the scale codes above (10^-6).
        Micro = 6
    }
}
