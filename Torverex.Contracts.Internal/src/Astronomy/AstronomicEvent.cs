namespace Torverex.Contracts.Internal.Astronomy
{
    /// <summary>
    /// This enumeration defines the event for which a time should be calculated.
    /// </summary>
    public enum AstronomicEvent
    {
        /// <summary>
        /// AM and PM twilight are distinct events, selected together with a Twilight depth.
        /// </summary>
        TwilightAm,
        TwilightPm,
        Sunrise,
        Sunset,
        Noon
    }
}
