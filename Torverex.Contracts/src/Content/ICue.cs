/*
 * Read-only view of one cue in a sequence: identity and display name, length, fade-in and fade-out
 * times, and the end, skip and fade behaviors chosen for it.
 */
using System;

namespace Torverex.Contracts.Content
{
    public interface ICue
    {
        string Identifier { get; }

        string DisplayName { get; }

        TimeSpan Length { get; }

        TimeSpan FadeInTime { get; }

        TimeSpan FadeOutTime { get; }

        bool UseSequenceFadeTime { get; }

        bool IsSkippedOnNext { get; }

        CueEndBehavior CueEndBehavior { get; }

        CueSkipBehavior CueSkipBehavior { get; }
        
        FadeBehavior FadeBehavior { get; }
    }
}
