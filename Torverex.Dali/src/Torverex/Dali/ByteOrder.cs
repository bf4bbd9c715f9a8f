/*
 * Two byte-order choices, numbered 0 and 1 by declaration order.
 */
namespace Torverex.Dali
{
    public enum ByteOrder
    {
        MostSignificantByte,
        LowSignificantByte
    }
}
