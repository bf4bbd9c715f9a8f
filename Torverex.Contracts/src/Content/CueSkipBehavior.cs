/*
 * Five values read from ICue.CueSkipBehavior, numbered 0 to 4 in declared order.
 */
namespace Torverex.Contracts.Content
{
    public enum CueSkipBehavior
    {
        MatchSequence,
        DoNothing,
        FadeFromLastFrame,
        CrossFade,
        HoldLastFrame
    }
}
