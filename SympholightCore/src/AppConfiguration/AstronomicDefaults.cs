/*
 * Compile-time defaults for astronomic scheduling: sunset with civil twilight, a location given as
 * degrees, minutes and hemisphere sign, zero offsets and time-zone names. Because they are
 * constants, their values are copied into callers when those callers are compiled.
 */
namespace SympholightCore.AppConfiguration
{
    public static class AstronomicDefaults
    {
        public const Torverex.Contracts.Internal.Astronomy.AstronomicEvent AstronomicEvent = Torverex.Contracts.Internal.Astronomy.AstronomicEvent.Sunset;
        public const Torverex.Contracts.Internal.Astronomy.Twilight Twilight = Torverex.Contracts.Internal.Astronomy.Twilight.Civil;
        public const string LocationName = "Berlin";
        public const string LocationCountry = "GERMANY";
        public const long LatitudeDegrees = 52;
        /// <summary>
        /// Minutes are sixtieths of a degree, so 52° 27′ North is 52 + 27/60 = 52.45 decimal
        /// degrees.
        /// </summary>
        public const long LatitudeMinutes = 27;
        public const Torverex.Contracts.Internal.Astronomy.LatitudeSign LatitudeSign = Torverex.Contracts.Internal.Astronomy.LatitudeSign.North;
        public const long LongitudeDegrees = 13;
        /// <summary>
        /// Likewise, 13° 18′ East is 13 + 18/60 = 13.3 decimal degrees; the sign enums, not
        /// negative numbers, carry the hemisphere.
        /// </summary>
        public const long LongitudeMinutes = 18;
        public const Torverex.Contracts.Internal.Astronomy.LongitudeSign LongitudeSign = Torverex.Contracts.Internal.Astronomy.LongitudeSign.East;
        public const long TimeOffset = 0;
        public const long LatestStartOffset = 0;
        public const string TimeZoneStandardName = "W. Europe Standard Time";
        public const string TimeZoneDisplayName = "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna";
        public const string TimeZoneDayLightName = "W. Europe Daylight Time";
    }
}
