using System;
using System.Linq;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The web UI's remote control calls a sequence's content methods by the names of its descriptors.
    /// </summary>
    [Collection("IoC")]
    public class SequenceRemoteControlTests
    {
        [Fact]
        public void SequenceIsStartedPausedContinuedMovedToACueFinishedAndStoppedByItsContentMethods()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new SequenceCueFactory());
                var design = new DesignTimeContent("Show");
                var cues = new[] { 1000000L, 2000000L }.Select(length =>
                {
                    var cue = design.CreateObject(SequenceCue.Type);
                    cue.SetPropertyValue(SequenceCue.PropertyLength, length);
                    return cue;
                }).ToArray();
                cues[1].SetPropertyValue(BaseContentClass.PropertyIdentifier, "Chorus");
                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cues));
                var sequence = (SequenceImpl)runtime.Create(spec);
                sequence.Sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
                PlaybackState State() => sequence.GetPropertyValue(Sequence.PropertyPlaybackState);

                sequence.CallContentMethodInOut("Start", new object[0]);
                Assert.Equal(PlaybackState.Playing, State());
                sequence.CallContentMethodInOut("Pause", new object[0]);
                Assert.Equal(PlaybackState.Paused, State());
                sequence.CallContentMethodInOut("Continue", new object[0]);
                Assert.Equal(PlaybackState.Playing, State());

                // An object argument arrives resolved by its identifier, as the remote control resolves it.
                var cue = runtime.GetObjectByIdentifier("Chorus");
                sequence.CallContentMethodInOut("GotoCue", new object[] { cue });
                cue.Release();
                Assert.Equal(1000000L, sequence.PositionMicroseconds);
                sequence.CallContentMethodInOut("GotoPreviousCue", new object[0]);
                Assert.Equal(0L, sequence.PositionMicroseconds);
                sequence.CallContentMethodInOut("GotoNextCue", new object[0]);
                Assert.Equal(1000000L, sequence.PositionMicroseconds);

                sequence.CallContentMethodInOut("SetFinish", new object[] { true });
                Assert.True(sequence.GetPropertyValue(Sequence.PropertyFinishing));
                sequence.CallContentMethodInOut("Stop", new object[0]);
                Assert.Equal(PlaybackState.Stopped, State());
                Assert.False(sequence.IsActive);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
