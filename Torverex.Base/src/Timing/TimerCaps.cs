/*
 * Sequential-layout pair of ints for native interop, holding minimum and maximum timer periods.
 */
using System.Runtime.InteropServices;

namespace Torverex.Base.Timing
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct TimerCaps
  {
    public int PeriodMin;
    public int PeriodMax;
  }
}
