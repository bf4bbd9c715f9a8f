/*
 * Exposes two static read-only strings, E and M, set once at type initialization.
 */
namespace A
{
    internal sealed class CEX
    {
        public static readonly string E = "";
        public static readonly string M = CXX.E(48906);
    }
}
