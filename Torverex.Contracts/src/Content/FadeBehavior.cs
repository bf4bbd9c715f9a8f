/*
 * Fade choices read from ICue.FadeBehavior; CrossFade and FadeFromLastFrame have swapped numbers
 * compared with CueSkipBehavior.
 */
namespace Torverex.Contracts.Content
{
    public enum FadeBehavior
    {
        MatchSequence,
        DoNothing,
        CrossFade,
        FadeFromLastFrame,
        HoldLastFrame
    }
}
