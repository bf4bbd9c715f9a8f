/*
 * Shared string constants passed to the bus interface attribute descriptors.
 */
namespace A
{
    internal sealed class AJD
    {
        public static readonly string K = "";
        public static readonly string D = LFD.K(49576);
    }
}
