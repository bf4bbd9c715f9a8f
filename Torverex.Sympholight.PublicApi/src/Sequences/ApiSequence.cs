using Torverex.DistributedData;
using Torverex.Model.Dmx.Content;

namespace Torverex.Sympholight.PublicApi.Sequences
{
    /// <summary>
    /// Represents a API sequence.
    /// </summary>
    public class ApiSequence : Sequence
    {
        /// <summary>
        /// Instances are built by the repository's Construct, which passes itself as the owner.
        /// </summary>
        public ApiSequence(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating the playback state.
        /// </summary>
        public PlaybackState PlaybackState
        {
            get => PlaybackStateProperty.Value;
            set
            {
                // Unlike the other setters, this one commits even when the value is unchanged, so
                // setting the same state still publishes a change.
                PlaybackStateProperty.Value = value;
                Commit();
            }
        }

        /// <summary>
        /// Get or sets a value indicating whether the sequence must loop after it has reached its end.
        /// </summary>
        public bool DoLoop
        {
            get => DoLoopProperty.Value;
            set
            {
                // The equality check skips the commit when nothing changed, so no redundant update
                // is distributed.
                if (value != DoLoopProperty.Value)
                {
                    DoLoopProperty.Value = value;
                    Commit();
                }
            }
        }

        /// <summary>
        /// Gets or sets the timestamp of the start of the sequence playback.
        /// </summary>
        public long StartTimestamp
        {
            get => StartTimestampProperty.Value;
            set
            {
                if (value != StartTimestampProperty.Value)
                {
                    StartTimestampProperty.Value = value;
                    Commit();
                }
            }
        }
    }
}
