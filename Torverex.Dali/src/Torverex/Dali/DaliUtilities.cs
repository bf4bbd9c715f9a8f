/*
 * Returns elapsed time measured from a baseline reading of a high-resolution microsecond counter.
 */
namespace Torverex.Dali
{
    internal static class DaliUtilities
    {
        /// <summary>
        /// The baseline is read once, when the type is initialised. Millis divides by 1000 and
        /// truncates, so 2,999 µs gives 2 ms.
        /// </summary>
        private static readonly long Tick = Torverex.Base.Utils.HighResolutionCounter.MicrosValue;

        public static long Micros()
        {
            return Torverex.Base.Utils.HighResolutionCounter.MicrosValue - Tick;
        }
        public static long MicrosFromTick(long tick)
        {
            return tick - Tick;
        }
        public static long Millis()
        {
            return Micros() / 1000;
        }
        public static long MillisFromTick(long tick)
        {
            return MicrosFromTick(tick) / 1000;
        }
    }
}
