using Torverex.Base.Utils;

namespace A {
/// <summary>
///     Helper class to measure elapsed times in the Dali Device Layer
/// </summary>
internal static class HKM {
/// <summary>
/// The counter is read once, when the class is first used, and all results are offsets from that
/// reading.
/// </summary>
private static readonly long startMicroseconds = HighResolutionCounter.Microseconds;

/// <summary>
///     Returns absolute elapsed microseconds for monitoring in the DALI device layer.
/// </summary>
/// <returns>Elapsed microseconds.</returns>
public static long MicroSeconds() {
return HighResolutionCounter.Microseconds - startMicroseconds;
}

/// <summary>
///     Returns absolute microseconds for monitoring in the DALI device layer.
/// </summary>
/// <param name="t">A time in microseconds.</param>
/// <returns>Elapsed microseconds.</returns>
public static long MicroSeconds(long t) {
// The parameter is taken as a raw HighResolutionCounter reading in microseconds. A time taken
// before the class was first used gives a negative result.
return t - startMicroseconds;
}

/// <summary>
///     Returns absolute elapsed milliseconds for monitoring in the DALI device layer.
/// </summary>
/// <returns>Elapsed milliseconds.</returns>
public static long MilliSeconds() {
// Integer division truncates toward zero, so 1999 µs gives 1 ms.
return MicroSeconds() / 1000;
}

/// <summary>
///     Returns absolute milliseconds for monitoring in the DALI device layer.
/// </summary>
/// <param name="t">A time in microseconds.</param>
/// <returns>Elapsed milliseconds.</returns>
public static long MilliSeconds(long t) {
return MicroSeconds(t) / 1000;
}
}
}
