/*
 * Holds a named place as whole degrees and minutes of latitude and longitude, each paired with a
 * separate sign value, plus three time-zone name strings. The constructor stores every value once,
 * limiting the angular parts as it does, and the read-only properties then return them unchanged.
 * Equals compares all eleven stored values, while GetHashCode mixes every value except the name
 * and country.
 */
using System;
using System.Linq;
using Torverex.Contracts.Internal.Astronomy;

namespace Torverex.Base.Data.Astronomy
{
    /// <summary>
    /// A location on the earth, stored as values for longitude and latitude.
    /// In East/West format.  
    /// </summary>
    public sealed class Location
    {
        private readonly string _locationName;
        private readonly string _locationCountry;
        /// <summary>
        /// Degrees and minutes are unsigned, so they cannot be negative; the hemisphere comes only
        /// from the matching sign field.
        /// </summary>
        private readonly uint _latitudeDegrees;
        private readonly uint _latitudeMinutes;
        private readonly LatitudeSign _latitudeSign;
        private readonly uint _longitudeDegrees;
        private readonly uint _longitudeMinutes;
        private readonly LongitudeSign _longitudeSign;
        private readonly string _timeZoneStandardName;
        private readonly string _timeZoneDisplayName;
        private readonly string _timeZoneDaylightName;

        /// <summary>
        /// No argument is checked for null; the name, country and time-zone strings are stored
        /// exactly as passed.
        /// </summary>
        public Location(string name, string country, uint latitudeDegrees, uint latitudeMinutes, LatitudeSign latitudeSign, uint longitudeDegrees, uint longitudeMinutes, LongitudeSign longitudeSign, string timeZoneStandardName, string timeZoneDisplayName, string timeZoneDaylightName)
        {
            _locationName = name;
            _locationCountry = country;
            // Math.Min caps the value rather than rejecting it: a latitude of 200 degrees is
            // stored as 180, and 45 stays 45. Latitude and longitude use the same cap of 180.
            _latitudeDegrees = Math.Min(latitudeDegrees, 180);
            // Minutes are capped at 60, and 60 itself is kept, so 75 becomes 60 while 60 stays 60.
            _latitudeMinutes = Math.Min(latitudeMinutes, 60);
            _latitudeSign = latitudeSign;
            _longitudeDegrees = Math.Min(longitudeDegrees, 180);
            _longitudeMinutes = Math.Min(longitudeMinutes, 60);
            _longitudeSign = longitudeSign;
            _timeZoneStandardName = timeZoneStandardName;
            _timeZoneDisplayName = timeZoneDisplayName;
            _timeZoneDaylightName = timeZoneDaylightName;
        }

        public string Name
        {
            get { return _locationName; }
        }

        public string Country
        {
            get { return _locationCountry; }
        }

        public uint LatitudeDegrees
        {
            get { return _latitudeDegrees; }
        }

        public uint LatitudeMinutes
        {
            get { return _latitudeMinutes; }
        }

        public LatitudeSign LocationLatitudeSign
        {
            get { return _latitudeSign; }
        }

        public uint LongitudeDegrees
        {
            get { return _longitudeDegrees; }
        }

        public uint LongitudeMinutes
        {
            get { return _longitudeMinutes; }
        }

        public LongitudeSign LocationLongitudeSign
        {
            get { return _longitudeSign; }
        }

        public string TimeZoneStandardName
        {
            get { return _timeZoneStandardName; }
        }

        public string TimeZoneDisplayName
        {
            get { return _timeZoneDisplayName; }
        }

        public string TimeZoneDaylightName
        {
            get { return _timeZoneDaylightName; }
        }
        /// <summary>
        /// Returns false for null or for any object that is not a Location.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            Location that = obj as Location;
            if (that != null)
            {
                // Starts from true and ANDs in each comparison, so a single mismatch makes the
                // result false. String == compares by value and treats two null strings as equal.
                isEqual = true;
                isEqual &= Name == that.Name;
                isEqual &= Country == that.Country;
                isEqual &= LatitudeDegrees == that.LatitudeDegrees;
                isEqual &= LatitudeMinutes == that.LatitudeMinutes;
                isEqual &= LocationLatitudeSign == that.LocationLatitudeSign;
                isEqual &= LongitudeDegrees == that.LongitudeDegrees;
                isEqual &= LongitudeMinutes == that.LongitudeMinutes;
                isEqual &= LocationLongitudeSign == that.LocationLongitudeSign;
                isEqual &= TimeZoneStandardName == that.TimeZoneStandardName;
                isEqual &= TimeZoneDisplayName == that.TimeZoneDisplayName;
                isEqual &= TimeZoneDaylightName == that.TimeZoneDaylightName;
            }
            return isEqual;
        }

        public override int GetHashCode()
        {
            // Folds each hashed field in with the seed 17 and multiplier 23. Name and Country are
            // left out, so two locations that differ only in those share a hash. Equal locations
            // still hash alike because they agree on every hashed field.
            int hash = 17;
            hash = hash * 23 + LatitudeDegrees.GetHashCode();
            hash = hash * 23 + LatitudeMinutes.GetHashCode();
            hash = hash * 23 + LocationLatitudeSign.GetHashCode();
            hash = hash * 23 + LongitudeDegrees.GetHashCode();
            hash = hash * 23 + LongitudeMinutes.GetHashCode();
            hash = hash * 23 + LocationLongitudeSign.GetHashCode();
            // A null time-zone name adds 0 instead of calling GetHashCode on null.
            hash = hash * 23 + (TimeZoneStandardName != null ? TimeZoneStandardName.GetHashCode() : 0);
            hash = hash * 23 + (TimeZoneDisplayName != null ? TimeZoneDisplayName.GetHashCode() : 0);
            hash = hash * 23 + (TimeZoneDaylightName != null ? TimeZoneDaylightName.GetHashCode() : 0);
            return hash;
        }
    }
}
