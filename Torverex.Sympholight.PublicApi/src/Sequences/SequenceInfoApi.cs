using Torverex.Model.Dmx.Content;
using System;

namespace Torverex.Sympholight.PublicApi.Sequences
{
    /// <summary>
    /// Represents a wrapper of a <see cref="Sequence"/> for handling API-specific sequence operations.
    /// </summary>
    public class SequenceInfoApi
    {
        #region Fields

        /// <summary>
        /// Identity and other fields are read live from the sequence on every access; only the
        /// playback state and start time can be pinned at construction.
        /// </summary>
        private readonly Sequence _sequence;
        private readonly PlaybackState? _playbackState;
        private readonly long? _startTimeStamp;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="SequenceInfoApi"/>.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        public SequenceInfoApi(Sequence sequence)
        {
            // Each constructor rejects a null sequence here, so the properties below can
            // dereference it freely.
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            // A null override means the property below falls back to the sequence's live state.
            _playbackState = null;
            _startTimeStamp = null;
        }

        /// <summary>
        /// Initializes an instance of <see cref="SequenceInfoApi"/>.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="playbackState">The playback state.</param>
        public SequenceInfoApi(Sequence sequence, PlaybackState playbackState)
        {
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            // The supplied state overrides the live one. The controller passes the state it has
            // just requested, because the shared value may not have been updated yet when the
            // response is built.
            _playbackState = playbackState;
            _startTimeStamp = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceInfoApi"/> class.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="playbackState">The playback state.</param>
        /// <param name="startTimeStamp">The start timestamp.</param>
        public SequenceInfoApi(Sequence sequence, PlaybackState playbackState, long startTimeStamp)
        {
            _sequence = sequence ?? throw new ArgumentNullException(nameof(sequence));
            _playbackState = playbackState;
            // The caller's timestamp is reported instead of the sequence's own, so the response
            // carries exactly the value the caller set.
            _startTimeStamp = startTimeStamp;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Identifier => _sequence.Identifier;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName => _sequence.DisplayName;

        /// <summary>
        /// Gets the sympholight identifier.
        /// </summary>
        public string SympholightIdentifier => _sequence.SympholightSequenceId;

        /// <summary>
        /// Gets the playback state.
        /// </summary>
        public PlaybackState PlaybackState => _playbackState ?? _sequence.PlaybackState;

        /// <summary>
        /// Gets a value indicating whether the sequence must loop after it has reached its end.
        /// </summary>
        public bool DoLoop => _sequence.DoLoop;

        /// <summary>
        /// Gets the timestamp of the start of the sequence playback.
        /// </summary>
        public long StartTimestamp => _startTimeStamp ?? _sequence.StartTimestamp;

        /// <summary>
        /// Gets the index of the mutex group ot which the sequence belongs to.
        /// </summary>
        public int MutexGroupIndex => _sequence.MutexGroupIndex;

        /// <summary>
        /// Gets the identifier of the mutex group to which the sequence belongs to.
        /// </summary>
        public int MutexGroupId => _sequence.MutexGroupId;

        /// <summary>
        /// Gets the length of the sequence.
        /// </summary>
        public TimeSpan Length => _sequence.Length;

        #endregion
    }
}
