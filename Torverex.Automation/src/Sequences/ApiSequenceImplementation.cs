/*
 * Sequence whose playback state, loop flag and start timestamp setters write the underlying
 * property and commit it at once. These members hide the base class members through new.
 */
using Torverex.DistributedData;
using Torverex.Model.Dmx.Content;

namespace Torverex.Automation.Sequences
{
    public class ApiSequenceImplementation : Sequence
    {
        public ApiSequenceImplementation(DistributedRepository owner, string type, string identifier)
            : base(owner, type, identifier)
        {
        }

        public new PlaybackState PlaybackState
        {
            get => PlaybackStateProperty.Value;
            set
            {
                // Commits on every set, even when the value is unchanged, unlike the other two
                // setters.
                PlaybackStateProperty.Value = value;
                Commit();
            }
        }

        public new bool DoLoop
        {
            get => DoLoopProperty.Value;
            set
            {
                // An equal value skips both the write and the commit.
                if (value != DoLoopProperty.Value)
                {
                    DoLoopProperty.Value = value;
                    Commit();
                }
            }
        }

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
