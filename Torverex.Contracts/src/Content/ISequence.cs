using System;

namespace Torverex.Contracts.Content
{
    public interface ISequence
    {
        /// <summary>
        /// Looping can be switched at runtime; Stop and Finish below act on looping sequences.
        /// </summary>
        bool IsLooping { get; set; }
        bool IsPaused { get; }
        bool IsActive { get; }
        bool IsStopping { get; }

        void Stop();        // Stops a looping Sequence. (not robust, yet!)
        void Play();        // Plays a Sequence.
        void Finish();      // Finishes a looping Sequence.
        void Pause();       // Pauses a playing Sequence.
        void Resume();      // Resumes a paused Sequence.

        float Opacity { get; set; }
        TimeSpan Length { get; }
        TimeSpan Position { get; }

        /// <summary>
        /// CurrentCueName is only the name; CurrentCue gives the full ICue.
        /// </summary>
        string CurrentCueName { get; }
        string Identifier { get; }

        ICue CurrentCue { get; }
        ICue[] Cues { get; }
        void GoToCue(ICue cue);
        void GoToNextCue();
        void GoToPreviousCue();
        /// <summary>
        /// Cues can be looked up by Identifier or by DisplayName, which are separate strings.
        /// </summary>
        ICue GetCueByIdentifier(string identifier);
        ICue GetCueByDisplayName(string displayName);

        /// <summary>
        /// These three members describe the sequence's membership in a mutex group.
        /// </summary>
        int MutexGroupId { get; }
        IMutexGroup MutexGroup { get; }
        int MutexGroupIndex { get; }
    }
}
