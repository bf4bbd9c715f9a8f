/*
 * Three-valued mode enum with default numbering, 0 to 2.
 */
namespace A
{
    internal enum ProcessingMode
    {
        First,
        Second,
        Third
    }
}
