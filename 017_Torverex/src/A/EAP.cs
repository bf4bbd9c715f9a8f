using Torverex.Base.Utils;

namespace A
{
   /// <summary>
   /// A clock counted from when this class was first initialized. P gives microseconds and K gives
   /// milliseconds.
   /// </summary>
   internal static class EAP
   {
      private readonly static long startMicroseconds = HighResolutionCounter.Microseconds;
      public static long P()
      {
         return HighResolutionCounter.Microseconds - EAP.startMicroseconds;
      }

      /// <summary>
      /// from must be on the same counter as HighResolutionCounter.Microseconds. For example, start
      /// plus 5000 gives 5000 µs, and K returns 5 ms.
      /// </summary>
      public static long P(long from)
      {
         return from - EAP.startMicroseconds;
      }

      public static long K()
      {
         // Integer division truncates, so 1999 µs gives 1 ms.
         return EAP.P() / 1000L;
      }

      public static long K(long from)
      {
         return EAP.P(from) / 1000L;
      }
   }
}
