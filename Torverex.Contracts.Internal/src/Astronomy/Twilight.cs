namespace Torverex.Contracts.Internal.Astronomy
{
    /// <summary>
    /// This enumeration defines the possible states for a twilight, the break of dawn or the dusk.
    /// </summary>
    public enum Twilight
    {
        /// <summary>
        /// Values are the sun's depression below the horizon in degrees: civil 6, nautical 12,
        /// astronomical 18.
        /// </summary>
        Civil = 6,
        Nautic = 12,
        Astronomic = 18
    }
}
