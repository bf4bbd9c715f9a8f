using System.Diagnostics;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Monotonic microsecond counter based on <see cref="Stopwatch"/>, counting from the start of
    /// the process. <see cref="ClockMicroseconds"/> adds an offset that aligns the counter with a
    /// reference clock.
    /// </summary>
    public static class HighResolutionCounter
    {
        /// <summary>
        /// One second in microseconds.
        /// </summary>
        public const long OneSecond = 1000000L;

        private static readonly long _startTimestamp = Stopwatch.GetTimestamp();

        /// <summary>
        /// Gets or sets the offset in microseconds that is added to get <see cref="ClockMicroseconds"/>.
        /// </summary>
        public static long Offset { get; set; }

        /// <summary>
        /// Gets the microseconds elapsed since the counter started.
        /// </summary>
        public static long Microseconds
        {
            get
            {
                long ticks = Stopwatch.GetTimestamp() - _startTimestamp;
                // Whole seconds and the remainder are scaled apart, so the product cannot overflow.
                return ticks / Stopwatch.Frequency * OneSecond + ticks % Stopwatch.Frequency * OneSecond / Stopwatch.Frequency;
            }
        }

        /// <summary>
        /// Gets the microseconds elapsed since the counter started (same as <see cref="Microseconds"/>).
        /// </summary>
        public static long MicrosValue
        {
            get { return Microseconds; }
        }

        /// <summary>
        /// Gets the counter in microseconds plus <see cref="Offset"/>.
        /// </summary>
        public static long ClockMicroseconds
        {
            get { return Microseconds + Offset; }
        }

        /// <summary>Returns the microseconds plus the given milliseconds.</summary>
        public static long AddMilliSecondsToMicros(long micros, long milliSeconds)
        {
            return TimeUtils.AddMilliSecondsToMicros(micros, milliSeconds);
        }

        /// <summary>Returns the microseconds plus the given seconds.</summary>
        public static long AddSecondsToMicros(long micros, long seconds)
        {
            return TimeUtils.AddSecondsToMicros(micros, seconds);
        }

        /// <summary>Returns the microseconds plus the given minutes.</summary>
        public static long AddMinutesToMicros(long micros, long minutes)
        {
            return TimeUtils.AddMinutesToMicros(micros, minutes);
        }
    }
}
