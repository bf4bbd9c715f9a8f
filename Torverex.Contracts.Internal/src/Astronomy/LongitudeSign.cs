namespace Torverex.Contracts.Internal.Astronomy
{
    /// <summary>
    /// This enumeration defines the available signs of longitude locations.
    /// </summary>
    public enum LongitudeSign
    {
        /// <summary>
        /// West is +1 and East is -1, so multiplying gives west-positive longitudes.
        /// </summary>
        East = -1,
        West = 1
    }
}
