using System;

namespace Torverex.Contracts.Internal.Astronomy
{
    /// <summary>
    /// This class stores all information which are necessary to calculate astronomically exact values
    /// for a specific geographical location.
    /// </summary>
    /// <remarks>
    /// The information consist of the name of the location, the country it is located in, the data for
    /// the latitude and longitude, and the time zone-specific information.
    /// </remarks>
    public sealed class Location
    {
        private readonly string _name;
        private readonly string _country;
        private readonly uint _latitudeDegree;
        private readonly uint _latitudeMinutes;
        private readonly LatitudeSign _latitudeSign;
        private readonly uint _longitudeDegree;
        private readonly uint _longitudeMinutes;
        private readonly LongitudeSign _longitudeSign;
        private readonly string _timeZoneStandardName;
        private readonly string _timeZoneDisplayName;
        private readonly string _timeZoneDaylightName;

        /// <summary>
        /// Degrees and minutes are unsigned; the hemisphere is carried only by the sign arguments.
        /// Names are stored as given and may be null.
        /// </summary>
        public Location( string name, string country, uint latitudeDegrees, uint latitudeMinutes,
                         LatitudeSign latitudeSign, uint longitudeDegrees, uint longitudeMinutes,
                         LongitudeSign longitudeSign, string timeZoneStandardName, string timeZoneDisplayName,
                         string timeZoneDaylightName )
        {
            _name = name;
            _country = country;
            // Out-of-range input is clamped, not rejected: 200 degrees becomes 180. Latitude uses
            // the same upper bound of 180 as longitude.
            _latitudeDegree = Math.Min( latitudeDegrees, 180 );
            // Minutes above 60 are clamped to 60, so 75 becomes 60. 60 itself stays allowed.
            _latitudeMinutes = Math.Min( latitudeMinutes, 60 );
            _latitudeSign = latitudeSign;
            _longitudeDegree = Math.Min( longitudeDegrees, 180 );
            _longitudeMinutes = Math.Min( longitudeMinutes, 60 );
            _longitudeSign = longitudeSign;
            _timeZoneStandardName = timeZoneStandardName;
            _timeZoneDisplayName = timeZoneDisplayName;
            _timeZoneDaylightName = timeZoneDaylightName;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
        public string Country
        {
            get
            {
                return _country;
            }
        }
        public uint LatitudeDegrees
        {
            get
            {
                return _latitudeDegree;
            }
        }
        public uint LatitudeMinutes
        {
            get
            {
                return _latitudeMinutes;
            }
        }
        public LatitudeSign LocationLatitudeSign
        {
            get
            {
                return _latitudeSign;
            }
        }
        public uint LongitudeDegrees
        {
            get
            {
                return _longitudeDegree;
            }
        }
        public uint LongitudeMinutes
        {
            get
            {
                return _longitudeMinutes;
            }
        }
        public LongitudeSign LocationLongitudeSign
        {
            get
            {
                return _longitudeSign;
            }
        }
        public string TimeZoneStandardName
        {
            get
            {
                return _timeZoneStandardName;
            }
        }
        public string TimeZoneDisplayName
        {
            get
            {
                return _timeZoneDisplayName;
            }
        }
        public string TimeZoneDaylightName
        {
            get
            {
                return _timeZoneDaylightName;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="Object"/> is equal to the current
        /// <see cref="Object"/>; otherwise, false.
        /// </returns>
        /// <param name="obj">
        /// The <see cref="Object"/> to compare with the current <see cref="Object"/>. 
        /// </param>
        public override bool Equals( object obj )
        {
            bool result = false;
            Location item = obj as Location;

            if (item != null)
            {
                result = true;
                // String comparison is ordinal and treats two nulls as equal.
                result &= Name == item.Name;
                result &= Country == item.Country;
                result &= LatitudeDegrees == item.LatitudeDegrees;
                result &= LatitudeMinutes == item.LatitudeMinutes;
                result &= LocationLatitudeSign == item.LocationLatitudeSign;
                result &= LongitudeDegrees == item.LongitudeDegrees;
                result &= LongitudeMinutes == item.LongitudeMinutes;
                result &= LocationLongitudeSign == item.LocationLongitudeSign;
                result &= TimeZoneStandardName == item.TimeZoneStandardName;
                result &= TimeZoneDisplayName == item.TimeZoneDisplayName;
                result &= TimeZoneDaylightName == item.TimeZoneDaylightName;
            }
            // False for null or any object that is not a Location.
            return result;
        }

        /// <summary>
        /// Overridden implementation of the inherited <see cref="Object.GetHashCode"/>.
        /// </summary>
        /// <returns>The hash code for the synthesized property of this instance.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash leaves out Name and Country. Equal locations still hash alike, but
                // locations that differ only by name collide.
                int hash = 17;
                hash = hash * 23 + LatitudeDegrees.GetHashCode();
                hash = hash * 23 + LatitudeMinutes.GetHashCode();
                hash = hash * 23 + LocationLatitudeSign.GetHashCode();
                hash = hash * 23 + LongitudeDegrees.GetHashCode();
                hash = hash * 23 + LongitudeMinutes.GetHashCode();
                hash = hash * 23 + LocationLongitudeSign.GetHashCode();
                // Null time zone names contribute 0, matching Equals treating two nulls as equal.
                hash = hash * 23 + (TimeZoneStandardName != null ? TimeZoneStandardName.GetHashCode() : 0);
                hash = hash * 23 + (TimeZoneDisplayName != null ? TimeZoneDisplayName.GetHashCode() : 0);
                hash = hash * 23 + (TimeZoneDaylightName != null ? TimeZoneDaylightName.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
