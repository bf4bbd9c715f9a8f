using System;

namespace Torverex.Base.Utils
{
    public static class TimeUtils
    {
        /// <summary>Returns new microseconds added with another given milliseconds.</summary>
        /// <param name="micros"></param>
        /// <param name="milliSeconds"></param>
        /// <returns>New microseconds added by the given milliseconds.</returns>
        public static long AddMilliSecondsToMicros(long micros, long milliSeconds)
        {
            try
            {
                // Long multiplication wraps without raising an exception unless checked arithmetic
                // is on, so this catch never runs in that case.
                return micros + (milliSeconds * 1000);
            }
            catch (ArgumentOutOfRangeException)
            {
                return micros;
            }
        }

        /// <summary>Returns new microseconds added with another given seconds.</summary>
        /// <param name="micros"></param>
        /// <param name="seconds"></param>
        /// <returns>New microseconds added by the given seconds.</returns>
        public static long AddSecondsToMicros(long micros, long seconds)
        {
            long ms;
            try
            {
                // 2 s becomes 2000 ms, then 2000000 µs.
                ms = (seconds * 1000);
            }
            catch (ArgumentOutOfRangeException)
            {
                return micros;
            }

            return AddMilliSecondsToMicros(micros, ms);
        }

        /// <summary>Returns new microseconds added with another given minutes.</summary>
        /// <param name="micros"></param>
        /// <param name="minutes"></param>
        /// <returns>New microseconds added by the given minutes.</returns>
        public static long AddMinutesToMicros(long micros, long minutes)
        {
            long s;
            try
            {
                s = (minutes * 60);
            }
            catch (ArgumentOutOfRangeException)
            {
                // This returns the minutes, not the micros, on the catch path.
                return minutes;
            }

            // 1 minute becomes 60 s, then 60000000 µs.
            return AddSecondsToMicros(micros, s);
        }

        /// <summary>Returns the micros computed as miliseconds by dividing it by 1000.</summary>
        /// <param name="micros"></param>
        /// <returns>The micros computed as miliseconds.</returns>
        public static long MicrosToMilliSeconds(long micros)
        {
            // Integer division truncates toward zero: 1999 µs gives 1 ms and -1999 gives -1.
            return (micros / 1000);
        }

        /// <summary>Returns the micros computed as miliseconds as double by dividing it by 1000.</summary>
        /// <param name="micros"></param>
        /// <returns>The micros computed as miliseconds as double.</returns>
        public static double MicrosToMilliSecondsAsDouble(long micros)
        {
            // Keeps the fraction: 1500 µs gives 1.5.
            return (micros / (double)1000);
        }

        /// <summary>Returns the micros computed as seconds by dividing it by 1000000.</summary>
        /// <param name="micros"></param>
        /// <returns>The micros computed as seconds.</returns>
        public static long MicrosToSeconds(long micros)
        {
            return (micros / 1000000);
        }

        /// <summary>Returns the micros computed as seconds as double by dividing it by 1000000.</summary>
        /// <param name="micros"></param>
        /// <returns>The micros computed as seconds as double.</returns>
        public static double MicrosToSecondsAsDouble(long micros)
        {
            return (micros / (double)1000000);
        }

        public static void SplitMicrosToDaysHoursMinutesSecondsMilliSeconds(long microsTime, out long days, out long hours, out long minutes, out long seconds, out long milliSeconds)
        {
            // Sub-millisecond time is dropped before splitting.
            long time = MicrosToMilliSeconds(microsTime);
            SplitMilliSecondsToDaysHoursMinutesSecondsMilliSeconds(time, out days, out hours, out minutes, out seconds, out milliSeconds);
        }
        public static void SplitMilliSecondsToDaysHoursMinutesSecondsMilliSeconds(long milliSecondsTime, out long days, out long hours, out long minutes, out long seconds, out long milliSeconds)
        {
            // Each part comes from the same TimeSpan, so values stay consistent; for negative
            // input every part is negative.
            milliSeconds = TimeSpan.FromMilliseconds(milliSecondsTime).Milliseconds;
            seconds = TimeSpan.FromMilliseconds(milliSecondsTime).Seconds;
            minutes = TimeSpan.FromMilliseconds(milliSecondsTime).Minutes;
            hours = TimeSpan.FromMilliseconds(milliSecondsTime).Hours;
            // Days is not capped, so times over a day keep all full days here.
            days = TimeSpan.FromMilliseconds(milliSecondsTime).Days;
        }

        /// <summary>Formats microsTime as days, hours, minutes, seconds and milliseconds.</summary>
        /// <param name="microsTime"></param>
        /// <returns>Formatted microsTime string.</returns>
        public static string FormatMicrosTime(long microsTime)
        {
            long days, hours, minutes, seconds, milliSeconds;
            SplitMicrosToDaysHoursMinutesSecondsMilliSeconds(microsTime, out days, out hours, out minutes, out seconds, out milliSeconds);

            // Days, then hours, minutes and seconds with their format, then milliseconds with
            // their own format.
            return days.ToString() + StringTable.Get(3314) + hours.ToString(StringTable.Get(3317)) + StringTable.Get(3322) + minutes.ToString(StringTable.Get(3317)) + StringTable.Get(3322) + seconds.ToString(StringTable.Get(3317)) + StringTable.Get(3314) + milliSeconds.ToString(StringTable.Get(3325));
        }
    }
}
