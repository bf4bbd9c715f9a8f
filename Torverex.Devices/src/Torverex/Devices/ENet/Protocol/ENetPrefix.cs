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
        // The name 037's SystemStatusModule uses for the same scale (degrees scaled by 1000).
        Micro = Milli
    }
}
