using Torverex.Base.Utils;

namespace A
{
   /// <summary>
   /// A clock counted from when this class was first initialized. MicroSeconds gives microseconds and MilliSeconds gives
   /// milliseconds.
   /// </summary>
   internal static class EAP
   {
      private readonly static long startMicroseconds = HighResolutionCounter.Microseconds;
      public static long MicroSeconds()
      {
         return HighResolutionCounter.Microseconds - EAP.startMicroseconds;
      }

      /// <summary>
      /// from must be on the same counter as HighResolutionCounter.Microseconds. For example, start
      /// plus 5000 gives 5000 µs, and MilliSeconds returns 5 ms.
      /// </summary>
      public static long MicroSeconds(long from)
      {
         return from - EAP.startMicroseconds;
      }

      public static long MilliSeconds()
      {
         // Integer division truncates, so 1999 µs gives 1 ms.
         return EAP.MicroSeconds() / 1000L;
      }

      public static long MilliSeconds(long from)
      {
         return EAP.MicroSeconds(from) / 1000L;
      }
   }
}
