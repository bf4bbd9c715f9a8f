namespace Torverex.Contracts.Internal.Astronomy
{
    /// <summary>
    /// This enumeration defines the available signs of latitude locations.
    /// </summary>
    public enum LatitudeSign
    {
        /// <summary>
        /// The values +1 and -1 can serve directly as a multiplier on the unsigned latitude.
        /// </summary>
        North = 1,
        South = -1
    }
}
