/*
 * Byte-backed enum of four ordinal states, 0 to 3, plus Unknown at 255.
 */
namespace A
{
    internal enum ByteState : byte
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Unknown = byte.MaxValue
    }
}
