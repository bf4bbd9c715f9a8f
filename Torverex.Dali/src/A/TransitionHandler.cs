/*
 * Void delegate receiving a sender, an FH transition and JH arguments.
 */
namespace A
{
    internal delegate void TransitionHandler(object sender, FH transition, JH eventArgs);
}
