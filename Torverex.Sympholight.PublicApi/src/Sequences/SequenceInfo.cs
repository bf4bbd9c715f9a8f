/*
 * Presents a sequence's details for the API, reading most values straight from the wrapped
 * Sequence. The playback state and start timestamp can instead be fixed at construction, and then
 * they take precedence over the sequence's own values.
 */
using System;
using Torverex.Model.Dmx.Content;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.PublicApi.Sequences
{
    public class SequenceInfo
    {
        private readonly Sequence _sequence;
        /// <summary>
        /// Null means no override was given, so PlaybackState falls back to the sequence's value at
        /// each read.
        /// </summary>
        private readonly PlaybackState? _playbackState;
        private readonly long? _startTimestamp;

        public SequenceInfo(Sequence sequence)
        {
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            _playbackState = null;
            _startTimestamp = null;
        }

        public SequenceInfo(Sequence sequence, PlaybackState playbackState)
        {
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            _playbackState = playbackState;
            _startTimestamp = null;
        }

        public SequenceInfo(Sequence sequence, PlaybackState playbackState, long startTimeStamp)
        {
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            _playbackState = playbackState;
            _startTimestamp = startTimeStamp;
        }

        public string Identifier => _sequence.Identifier;

        public string DisplayName => _sequence.DisplayName;

        public string SympholightIdentifier => _sequence.SympholightSequenceId;

        public PlaybackState PlaybackState => _playbackState ?? _sequence.PlaybackState;

        public bool DoLoop => _sequence.DoLoop;

        /// <summary>
        /// With the first constructor, this returns _sequence.StartTimestamp. With the third, it
        /// returns the passed startTimeStamp, whatever the sequence holds.
        /// </summary>
        public long StartTimestamp => _startTimestamp ?? _sequence.StartTimestamp;

        public int MutexGroupIndex => _sequence.MutexGroupIndex;

        public int MutexGroupId => _sequence.MutexGroupId;

        public TimeSpan Length => _sequence.Length;
    }
}
