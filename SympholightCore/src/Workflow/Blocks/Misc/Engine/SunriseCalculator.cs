using System;
using Torverex.Contracts.Internal.Astronomy;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Computes sunrise and sunset times for a given location. This class also includes a few utility functions.
    /// </summary>
    public sealed class SunriseCalculator
    {
        #region Members

        /// <summary>
        /// The value equals Math.PI to double precision. Range and the radian-to-degree steps in
        /// Calculate use it.
        /// </summary>
        private const double Pi = 3.141592653589793;

        private readonly Torverex.Base.Utils.IDateTimeProvider _dateTimeProvider;
        private double                                     _astronomicalTwilightBegin;
        private double                                     _astronomicalTwilightEnd;
        private double                                     _civilTwilightBegin;
        private double                                     _civilTwilightEnd;
        private DateTime                                   _date;
        private double                                     _dayLength;
        private double                                     _declination;
        private bool                                       _hasAstronomicalTwilightLimit;
        private bool                                       _hasCivilTwilightLimit;
        private bool                                       _hasNauticalTwilightLimit;
        private bool                                       _hasSunLimit;

        // This boolean is set to 'true' if the data contained herein is correct.

        private bool                      _isValidCalulation;
        private Location                  _location;
        private double                    _nauticalTwilightBegin;
        private double                    _nauticalTwilightEnd;
        private double                    _noonAltitude;
        private double                    _noonTime;
        private double                    _sunrise;
        private double                    _sunset;
        private double                    _temperature;

        #endregion

        /// <summary>
        /// Initializes (but not performs) a new instance of the SunriseCalculator class.
        /// </summary>
        /// <param name="location">The astro location in which the calculations will be performed.</param>
        /// <param name="date">The day on which the calculation will be based.</param>
        /// <param name="temperature">The temperature in Celsius.</param>
        /// <param name="dateTimeProvider">The datetime provider.</param>
        public SunriseCalculator(Location location, DateTime date, double temperature, Torverex.Base.Utils.IDateTimeProvider dateTimeProvider)
        {
            this._location        = location;
            this._isValidCalulation = false;
            this._dateTimeProvider = dateTimeProvider;
            this._date            = date;
            this._temperature     = temperature;
        }

        /// <summary>
        /// Gets or sets the location at which the next calculations will be performed.
        /// </summary>
        public Location CurrentLocation
        {
            get { return this._location; }

            set
            {
                this._isValidCalulation = false;
                this._location        = value;
            }
        }

        /// <summary>
        /// Gets or sets the date on which calculations will be performed.
        /// </summary>
        public DateTime Date
        {
            get { return this._date; }

            set
            {
                // Only a change of calendar day clears the cache, because Calculate uses just
                // _date.Date for the sun's position. Moving the time within the same day keeps the
                // cached results.
                if (!this._date.Date.Equals(value.Date))
                {
                    this._isValidCalulation = false;
                }

                this._date = value;
            }
        }

        /// <summary>
        /// Gets or sets the temperature at the location where the calculations will be performed.
        /// The temperature is given in degrees Celsius.
        /// </summary>
        public double Temperature
        {
            get { return this._temperature; }

            set
            {
                this._isValidCalulation = false;
                this._temperature     = value;
            }
        }

        /// <summary>
        /// Gets the length of the day in hours.
        /// </summary>
        public double DayLength
        {
            get
            {
                // Lazy evaluation: the first read after a change in location, day or temperature
                // runs the whole calculation once. Later reads return the cached fields.
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._dayLength;
            }
        }

        /// <summary>
        /// Gets the sunrise time in hours.
        /// </summary>
        public double Sunrise
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._sunrise;
            }
        }

        /// <summary>
        /// Gets the sunset time in hours.
        /// </summary>
        public double Sunset
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._sunset;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is a sunrise and/or sunset observable.
        /// </summary>
        public bool HasSunLimit
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._hasSunLimit;
            }
        }

        /// <summary>
        /// Gets the astronomical twilight begin time in hours.
        /// </summary>
        public double AstronomicalTwilightBegin
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._astronomicalTwilightBegin;
            }
        }

        /// <summary>
        /// Gets the astronomical twilight end time in hours.
        /// </summary>
        public double AstronomicalTwilightEnd
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._astronomicalTwilightEnd;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the astronomical twilight has a certain limit.
        /// </summary>
        public bool HasAstronomicalTwilightLimit
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._hasAstronomicalTwilightLimit;
            }
        }

        /// <summary>
        /// Gets the nautical twilight begin time in hours.
        /// </summary>
        public double NauticalTwilightBegin
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._nauticalTwilightBegin;
            }
        }

        /// <summary>
        /// Gets the nautical twilight end time in hours.
        /// </summary>
        public double NauticalTwilightEnd
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._nauticalTwilightEnd;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the nautical twilight has a certain limit.
        /// </summary>
        public bool HasNauticalTwilightLimit
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._hasNauticalTwilightLimit;
            }
        }

        /// <summary>
        /// Gets the civil twilight begin time in hours.
        /// </summary>
        public double CivilTwilightBegin
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._civilTwilightBegin;
            }
        }

        /// <summary>
        /// Gets the civil twilight end time in hours.
        /// </summary>
        public double CivilTwilightEnd
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._civilTwilightEnd;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the civil twilight has a certain limit.
        /// </summary>
        public bool HasCivilTwilightLimit
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._hasCivilTwilightLimit;
            }
        }

        /// <summary>
        /// Gets the sun altitude at noon.
        /// </summary>
        public double NoonAltitude
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._noonAltitude;
            }
        }

        /// <summary>
        /// Gets the time at which the sun is the highest in the sky. This is in hours.
        /// </summary>
        public double NoonTime
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._noonTime;
            }
        }

        /// <summary>
        /// Gets the declination. If the declination is positive then it is summertime,
        /// if it is negative then it is wintertime.
        /// </summary>
        public double Declination
        {
            get
            {
                if (this._isValidCalulation == false)
                {
                    this.Calculate();
                }

                return this._declination;
            }
        }

        // Functions

        /// <summary>
        /// Computes the number of days since 2000.
        /// </summary>
        /// <param name="date">The date</param>
        /// <returns>The number of days since 2000</returns>
        public static double GetDaysSince2000(DateTime date)
        {
            var TwoThousand = new DateTime(2000, 01, 01, 0, 0, 0);
            // Both dates use DateTimeKind.Unspecified, so no time-zone shift enters the
            // subtraction. Taking .Days truncates the 12-hour offset, so 2000-01-02 gives 1 and
            // 1999-12-31 gives 0, not -1.
            var d12 = new DateTime(date.Year, date.Month, date.Day, 12, 0, 0);

            double diff = (d12 - TwoThousand).Days;
            return diff;
        }

        /// <summary>
        /// Converts decimal degrees fraction (real number) to minutes.
        /// </summary>
        /// <param name="decimalDegrees">The decimal degrees.</param>
        /// <param name="degree">The output degree.</param>
        /// <param name="minutes">The output minutes.</param>
        public static void ConvertDecimalDegreeToMinutes(double decimalDegrees, out int degree, out int minutes)
        {
            // The sign is dropped, so -52.5 and 52.5 both give 52 degrees 30 minutes. The caller
            // must keep track of the hemisphere itself.
            decimalDegrees = Math.Abs(decimalDegrees);
            degree         = (int)decimalDegrees;
            var fraction   = decimalDegrees - degree;
            // Minutes are truncated, not rounded, so 52.9999 gives 52 degrees and 59 minutes.
            minutes        = (int)(60 * fraction);
        }

        /// <summary>
        /// Converts decimal degree fraction (minutes) to real minutes.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>The minutes, rounded to the nearest whole minute.</returns>
        public static double ConvertDecimalDegreeFractionToMinutes(double x)
        {
            x = Math.Abs(x);
            // Despite its name, this holds the whole-number part. The variable below holds the
            // fraction. For example, 3.25 gives 0.25 * 60 = 15.
            var fraction       = Math.Floor(x);
            var decimalDegrees = x - fraction;
            var minutes        = 60 * decimalDegrees;
            minutes = Round(minutes);
            return minutes;
        }

        /// <summary>
        /// Converts real degrees to decimal degrees.
        /// </summary>
        /// <param name="degree">The degree.</param>
        /// <param name="minutes">The minutes.</param>
        /// <returns>The decimal degrees.</returns>
        public static double ConvertDegreesToDecimal(uint degree, uint minutes)
        {
            // With minutes = 30 and degree = 52, the result is 52.5. The sign is applied
            // separately by the caller.
            double decimalDegree = degree + minutes / 60d;
            return decimalDegree;
        }

        /// <summary>
        /// Detects whether the calculations were made on a midnight sun.
        /// </summary>
        public bool IsMidnightSun()
        {
            if (this._isValidCalulation == false)
            {
                this.Calculate();
            }

            // These thresholds (23.9 h and 0.01 h) differ from the 23.95 and 0.05 bounds that
            // Calculate uses for _hasSunLimit. A day can therefore count as midnight sun and still
            // report HasSunLimit.
            return this._dayLength > 23.9;
        }

        /// <summary>
        /// Detects whether the calculations were made on a polar night.
        /// </summary>
        public bool IsPolarNight()
        {
            if (this._isValidCalulation == false)
            {
                this.Calculate();
            }

            return this._dayLength < 0.01;
        }

        /// <summary>
        /// Detects a leap year
        /// </summary>
        public static bool IsLeapYear(int year)
        {
            // Gregorian rule: 1900 is not a leap year, 2000 is, and 2024 is.
            var leap = year % 4 == 0;
            if (year % 100 == 0)
            {
                leap = false;
            }

            if (year % 400 == 0)
            {
                leap = true;
            }

            return leap;
        }

        /// <summary>
        /// Decodes the given time into a string representation.
        /// </summary>
        public static string DecodeTime(double dhr)
        {
            string label;
            int    hour;
            int    minute;
            bool   isYesterday;
            bool   isTomorrow;

            if (SunriseCalculator.DecodeTime(dhr, out hour, out minute, out isYesterday, out isTomorrow))
            {
                // The format produces a zero-padded "HH:mm", for example 7.5 gives "07:30".
                label = string.Format("{0,2:D2}:{1,2:D2}", hour, minute);
            }
            else
            {
                label = "Never";
            }

            // The arrows are added even to "Never". With the checks shown below, both flags stay
            // false after normalisation except when minute rounding pushes the hour to 24.
            if (isYesterday)
            {
                label += "↑";
            }

            if (isTomorrow)
            {
                label += "↓";
            }

            return label;
        }

        /// <summary>
        /// Decodes the given time into a string representation (easier for displaying).
        /// </summary>
        /// <param name="dhr">The dhr.</param>
        /// <param name="hour">The hour.</param>
        /// <param name="minute">The minute.</param>
        /// <param name="isYesterday">if set to <c>true</c> [is yesterday].</param>
        /// <param name="isTomorrow">if set to <c>true</c> [is tomorrow].</param>
        public static bool DecodeTime(double dhr, out int hour, out int minute, out bool isYesterday, out bool isTomorrow)
        {
            isYesterday = false;
            isTomorrow  = false;

            // Only values within [-24, 48] decode. Anything outside returns false with zeroed
            // outputs, so the caller shows "Never".
            if (dhr < -24.0 || dhr > 48.0)
            {
                hour   = 0;
                minute = 0;
                return false;
            }

            // A single shift of 24 maps the previous or next day onto the clock face. For example,
            // -1.5 becomes 22:30 and 25.5 becomes 01:30.
            if (dhr < 0.0)
            {
                dhr += 24.0;
            }
            else if (dhr > 24.0)
            {
                dhr -= 24.0;
            }

            hour = (int)dhr;
            var fraction = dhr - hour;
            fraction *= 60.0;
            minute   =  (int)Math.Round(fraction);

            // Rounding can give 60 minutes. For example, 6.999 becomes 07:00, and 23.999 becomes
            // hour 24, which sets isTomorrow.
            if (minute >= 60)
            {
                minute = 0;
                hour += 1;
            }

            if (hour < 0)
            {
                isYesterday = true;
            }
            else if (hour >= 24)
            {
                isTomorrow = true;
            }

            return true;
        }

        /// <summary>
        /// Decodes the utc time
        /// </summary>
        /// <param name="dhr">The dhr.</param>
        /// <param name="date">The date.</param>
        public static DateTime DecodeUtcTime(double dhr, DateTime date)
        {
            // The hours are split into whole days, hours and truncated minutes. For example, 30.25
            // gives days 1, hours 6, minutes 15. Integer casts truncate toward zero, so negative
            // values split into negative parts.
            var days    = (int)(dhr / 24);
            var hours   = (int)(dhr - days * 24);
            var minutes = (int)((dhr - (hours + days * 24)) * 60);

            // This copies the calendar day at midnight with DateTimeKind.Unspecified. The
            // fractional hours are added on top of midnight, not on top of the given time of day.
            var                     time2      = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            DateTime                returnTime = time2.AddDays(days);
            returnTime = returnTime.AddHours(hours);
            returnTime = returnTime.AddMinutes(minutes);
            return      returnTime;
        }

        /// <summary>
        /// Rounds the specified input to a closest integer
        /// </summary>
        /// <param name="x">The x.</param>
        private static double Round(double x)
        {
            // The cast truncates toward zero, so this rounds half up only for values above -0.5.
            // For example, 2.5 gives 3 and -1.7 gives -1.
            var tmpInteger = (int)(x + 0.5);
            return tmpInteger;
        }

        /// <summary>
        /// Brings the specified x to a range of [ 0, 2Pi >.
        /// </summary>
        /// <param name="x">The x.</param>
        private static double Range(double x)
        {
            // With x = 7, b is about 1.114 and rounds to 1, so a = 7 - 2Pi, which is about 0.717.
            // A negative remainder is lifted by 2Pi into [0, 2Pi).
            var b = x / Pi / 2;
            var a = 2 * Pi * (b - Round(b));

            if (a < 0)
            {
                a = 2 * Pi + a;
            }

            return a;
        }

        /// <summary>
        /// Calculates the hour angle.
        /// </summary>
        /// <param name="zenith">The zenith.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="declination">The declination.</param>
        private static double CalculateHourAngle(double zenith, double latitude, double declination)
        {
            // 0.017453292519943295 is Pi/180. The zenith is already in radians, while latitude and
            // declination arrive in degrees.
            var tv1 = Math.Cos(zenith) / Math.Cos(0.017453292519943295 * latitude) / Math.Cos(0.017453292519943295 * declination) - Math.Tan(0.017453292519943295 * latitude) * Math.Tan(0.017453292519943295 * declination);

            // Clamping keeps Acos defined when the sun never reaches this zenith. A clamp to 1
            // gives 0 degrees (the sun stays below it all day). A clamp to -1 gives 180 degrees
            // (the sun stays above it all day).
            if (tv1 < -1)
            {
                tv1 = -1;
            }

            if (tv1 > 1)
            {
                tv1 = 1;
            }

            double returnValue = Math.Acos(tv1);
            // The hour angle is returned in degrees. Dividing it by 15 converts it to hours of
            // time.
            returnValue /= 0.017453292519943295;
            return returnValue;
        }

        /// <summary>
        /// Computes sunrise and noon times based on the given latitude, longitude, date and time zone.
        /// </summary>
        private void Calculate()
        {
            // The flag is cleared first so that an exception part-way through leaves the cache
            // marked invalid.
            this._isValidCalulation = false;
            var ad = GetDaysSince2000(this._date.Date);
            var longitudeInRadian = Range(4.894967873435816 + 0.017202792393721557 * ad);

            //Sun's position
            var g = Range(6.240040768070287 + 0.017201970343643867 * ad);
            var e = Range(longitudeInRadian + 0.03342305517569141 * Math.Sin(g) + 0.00034906585039886593 * Math.Sin(2 * g));

            // Right ascension
            var obliquity = 0.4090877233749509 - 6.981317007977318E-09 * ad;
            var af = Math.Atan2(Math.Cos(obliquity) * Math.Sin(e), Math.Cos(e));
            var ag = Math.Asin(Math.Sin(obliquity) * Math.Sin(e));

            // Sidereal time at start
            var ai = 1440 - 720 * (longitudeInRadian - af) / Pi;

            // Only a single wrap is applied, so ai stays at or below 1440 minutes.
            if (ai > 1440)
            {
                ai = ai - 1440;
            }

            this._declination = 180 * ag / Pi;

            var latitude = SunriseCalculator.ConvertDegreesToDecimal(this._location.LatitudeDegrees, this._location.LatitudeMinutes);
            // The sign enum is compared as an integer, so only a value of -1 marks the southern
            // hemisphere.
            if (((int)this._location.LocationLatitudeSign) == -1) latitude *= -1;

            var longitude = SunriseCalculator.ConvertDegreesToDecimal(this._location.LongitudeDegrees, this._location.LongitudeMinutes);
            if (_location.LocationLongitudeSign == LongitudeSign.West) longitude *= -1;

            // Arc of day, corrected for horizon dip
            var corStanza = 159.4 / (273 + 1.0 * this._temperature);
            this._noonAltitude = 90 - latitude + this._declination;

            // When the declination exceeds the latitude, the sun culminates on the far side of the
            // zenith, so the altitude is mirrored.
            if (this._declination > latitude)
            {
                this._noonAltitude = 90 + latitude - this._declination;
            }

            // The refraction term is added only for a low noon sun (below 15 degrees), where the
            // added lift is large.
            if (this._noonAltitude < 15)
            {
                var refLeg = 1000 * (0.1594 + 0.0196 * this._noonAltitude + this._noonAltitude * this._noonAltitude * 0.00002) / (1 + 0.505 * this._noonAltitude + 0.0845 * this._noonAltitude * this._noonAltitude) / (273 + 1.0 * this._temperature);
                this._noonAltitude += refLeg;
            }

            var corEquatorHorizon = 0.265 + corStanza;

            var corEquatorAngle = SunriseCalculator.CalculateHourAngle(0.017453292519943295 * (90 + corEquatorHorizon), latitude, this._declination);

            // corEquatorAngle is half the day's arc in degrees. The full arc is divided by 15
            // degrees per hour, which gives the day length in hours.
            this._dayLength = corEquatorAngle / 7.5;

            // The twilight zeniths are 96, 102 and 108 degrees. Each twilight angle is the extra
            // hour angle beyond the refraction-corrected horizon.
            double civilTwilight       = SunriseCalculator.CalculateHourAngle(0.017453292519943295 * 96, latitude, this._declination);
            double civilTwilightAngle  = civilTwilight - corEquatorAngle;
            double nauticalTwilight    = SunriseCalculator.CalculateHourAngle(0.017453292519943295 * 102, latitude, this._declination);
            double nauticalTwilightAngle    = nauticalTwilight - corEquatorAngle;
            double astronomischeTwilight    = SunriseCalculator.CalculateHourAngle(0.017453292519943295 * 108, latitude, this._declination);
            double astronomischeTwilightAngle    = astronomischeTwilight - corEquatorAngle;

            // Sunrise, noon, sunset
            var tz = GetTimeZoneByNames( this._location.TimeZoneStandardName);
            
            // Sunrise and sunset are placed symmetrically around solar noon (offset3), each
            // shifted by the half-arc in hours.
            var offset = 12d+ ai / 60 - corEquatorAngle / 15 - longitude / 15;
            var offset2 = 12d + ai / 60 + corEquatorAngle / 15 - longitude / 15;
            var offset3 = 12d + ai / 60 - longitude / 15;


            // The hour offsets may exceed 24 or fall below 0. DecodeUtcTime then carries them into
            // another day before the conversion to local time.
            var sunRiseUtcTime = DecodeUtcTime(offset, this.Date);
            var sunRiseLocalTime = TimeZoneInfo.ConvertTimeFromUtc(sunRiseUtcTime,tz);
            

            var sunSetUtcTime = DecodeUtcTime(offset2, this.Date);
            var sunSetLocalTime = TimeZoneInfo.ConvertTimeFromUtc(sunSetUtcTime, tz);

            
            var noonUtcTime = DecodeUtcTime(offset3, this.Date);
            var noonLocalTime = TimeZoneInfo.ConvertTimeFromUtc(noonUtcTime, tz);
            

            // EncodeTime measures from this.Date's calendar day. A local time on the next day
            // therefore encodes as a value above 24, and one on the previous day as a negative
            // value.
            this._sunrise  = this.EncodeTime(sunRiseLocalTime);
            this._sunset   = this.EncodeTime(sunSetLocalTime);
            this._noonTime = this.EncodeTime(noonLocalTime);

            // When the sun limit is false, _sunrise and _sunset still hold values, coming from a
            // clamped hour angle of 0 or 180 degrees.
            if (this._dayLength < 23.95 && this._dayLength > 0.05)
            {
                this._hasSunLimit = true;
            }
            else
            {
                this._hasSunLimit = false;
            }

            // An hour angle of exactly 180 degrees means the clamp hit -1: the sun never sinks
            // below that twilight zenith on this day.
            this._hasCivilTwilightLimit       = civilTwilight < 180;
            this._hasNauticalTwilightLimit    = nauticalTwilight < 180;
            this._hasAstronomicalTwilightLimit = astronomischeTwilight < 180;

            // Civil twilight
            this._civilTwilightBegin = this._sunrise - (civilTwilightAngle / 15);
            this._civilTwilightEnd = this._sunset + (civilTwilightAngle / 15);

            //// Nautical twilight
            this._nauticalTwilightBegin = this._sunrise - (nauticalTwilightAngle / 15);
            this._nauticalTwilightEnd = this._sunset + (nauticalTwilightAngle / 15);

            //// Astronomical twilight
            this._astronomicalTwilightBegin = this._sunrise - (astronomischeTwilightAngle / 15);
            this._astronomicalTwilightEnd = this._sunset + (astronomischeTwilightAngle / 15);


            // The end times are wrapped only above 26, and the begin times above 24. An end just
            // after midnight therefore stays numerically after its begin. Negative values are
            // never wrapped.
            if (this._sunset > 26)
            {
                this._sunset -= 24;
            }

            if (this._sunrise > 24)
            {
                this._sunrise -= 24;
            }

            if (this._noonTime > 24)
            {
                this._noonTime -= 24;
            }

            if (this._civilTwilightBegin > 24)
            {
                this._civilTwilightBegin -= 24;
            }

            if (this._civilTwilightEnd > 26)
            {
                this._civilTwilightEnd -= 24;
            }

            if (this._nauticalTwilightBegin > 24)
            {
                this._nauticalTwilightBegin -= 24;
            }

            if (this._nauticalTwilightEnd > 26)
            {
                this._nauticalTwilightEnd -= 24;
            }

            if (this._astronomicalTwilightBegin > 24)
            {
                this._astronomicalTwilightBegin -= 24;
            }

            if (this._astronomicalTwilightEnd > 26)
            {
                this._astronomicalTwilightEnd -= 24;
            }

            this._isValidCalulation = true;
        }

        /// <summary>
        /// Encodes the time.
        /// </summary>
        /// <param name="time">The time.</param>
        private double EncodeTime(DateTime time)
        {
            var difDays = (time.Date - Date.Date).Days;
            // Minutes are scaled by 1/60 and seconds are ignored. For example, 01:30 on the
            // following day gives 25.5.
            return difDays * 24.0 + time.Hour + time.Minute * 0.01666666666666666666666666666667;
        }

        private TimeZoneInfo GetTimeZoneByNames(string standardName)
        {
            TimeZoneInfo result = null;

            foreach (var timeZone in _dateTimeProvider.Timezones)
            {
                // A zone matches by Id or by StandardName, and the first match in provider order
                // wins.
                if (timeZone.Id.Equals(standardName) ||
                    timeZone.StandardName.Equals(standardName))
                {
                    result = timeZone;
                    break;
                }
            }

            // On Linux the system zones carry IANA ids; the stored Windows name is converted.
            if (result == null && standardName != null)
            {
                TimeZoneInfo.TryFindSystemTimeZoneById(standardName, out result);
            }

            return result;
        }
    }
}
