/*
 * Delegate that maps a sender and a KH argument to a JH result.
 */
namespace A
{
    internal delegate JH EventConverter(object sender, KH eventArgs);
}
