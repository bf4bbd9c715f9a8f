using Torverex.Base.Utils;


namespace Torverex.Dali.Engine {
    /// <summary>
    /// This class is for 'Debug TimeStamp' only. Various debugging log messages show a timestamp (eg. messages for commands).
    /// </summary>
    internal static class DaliDebugTime {
        /// <summary>
        /// The reference point is taken once, on first use of the class. Every timestamp is
        /// measured relative to it.
        /// </summary>
        private static readonly long _initialMicros = HighResolutionCounter.Microseconds;

        public static long MicroSeconds() {
            return HighResolutionCounter.Microseconds - _initialMicros;
        }
        /// <summary>
        /// Converts an absolute HighResolutionCounter reading to the same relative scale, for
        /// example 5,000,000 minus a start of 1,000,000 gives 4,000,000.
        /// </summary>
        public static long MicroSeconds(long micros) {
            return micros - _initialMicros;
        }

        public static long MilliSeconds() {
            return MicroSeconds() / 1000;
        }
        /// <summary>
        /// Integer division truncates, so 4,999 microseconds becomes 4 ms.
        /// </summary>
        public static long MilliSeconds(long micros) {
            return MicroSeconds(micros) / 1000;
        }
    }
}
