/*
 * Gives microsecond and millisecond times measured from when the class is first initialized, by
 * subtracting a start reading of HighResolutionCounter.Microseconds.
 */
using Torverex.Base.Utils;

namespace Torverex.Dali.Engine
{
    internal static class MasterStopWatch
    {
        private static readonly long sStartTime = HighResolutionCounter.Microseconds;

        public static long MicroSeconds()
        {
            return HighResolutionCounter.Microseconds - sStartTime;
        }

        public static long MicroSeconds(long value)
        {
            return (value - sStartTime);
        }

        public static long MilliSeconds()
        {
            return MicroSeconds() / 1000;
        }

        /// <summary>
        /// Integer division truncates: 2999 µs becomes 2 ms.
        /// </summary>
        public static long MilliSeconds(long value)
        {
            return MicroSeconds(value) / 1000;
        }
    }
}
