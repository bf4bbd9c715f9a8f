/*
 * Pairs an ICue with a position index supplied by the caller and forwards every other property to
 * the wrapped cue on each read.
 */
using System;
using System.ComponentModel;
using Torverex.Contracts.Content;

namespace SympholightWebApi.Entities
{
    public class Cue : ICue
    {
        private readonly ICue _cue;

        public Cue(int index, ICue cue)
        {
            // Only a null cue is rejected. The index is not checked, so any int, including a
            // negative one, is accepted.
            if (cue == null)
            {
                throw new ArgumentNullException(nameof(cue));
            }

            _cue = cue;
            Index = index;
        }

        /// <summary>
        /// Index is fixed at construction and is not read from the wrapped cue, so it keeps its
        /// value even if the cue moves elsewhere.
        /// </summary>
        [ReadOnly(true)]
        public int Index { get; }

        [ReadOnly(true)]
        public string Identifier => _cue.Identifier;

        [ReadOnly(true)]
        public string DisplayName => _cue.DisplayName;

        [ReadOnly(true)]
        public TimeSpan Length => _cue.Length;

        [ReadOnly(true)]
        public TimeSpan FadeInTime => _cue.FadeInTime;

        [ReadOnly(true)]
        public TimeSpan FadeOutTime => _cue.FadeOutTime;

        [ReadOnly(true)]
        public bool UseSequenceFadeTime => _cue.UseSequenceFadeTime;

        [ReadOnly(true)]
        public bool IsSkippedOnNext => _cue.IsSkippedOnNext;

        [ReadOnly(true)]
        public CueEndBehavior CueEndBehavior => _cue.CueEndBehavior;

        [ReadOnly(true)]
        public CueSkipBehavior CueSkipBehavior => _cue.CueSkipBehavior;

        [ReadOnly(true)]
        public FadeBehavior FadeBehavior => _cue.FadeBehavior;
    }
}
