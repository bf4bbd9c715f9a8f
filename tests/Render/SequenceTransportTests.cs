using System;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class SequenceTransportTests
    {
        [Fact]
        public void PlayPauseResumeStop_RegistersWithSequencerAndRaisesEvents()
        {
            RenderTestSupport.Bootstrap();
            var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
            var sequence = new SequenceImpl(IoC.Get<RuntimeContent>(), Guid.NewGuid(), null) { Sequencer = sequencer };
            var started = 0;
            var stopped = 0;
            sequencer.SequenceStarted += (s, e) => started++;
            sequencer.SequenceStopped += (s, e) => stopped++;

            sequence.Play();
            Assert.True(sequence.IsActive);
            Assert.Contains(sequence, sequencer.GetSequences());

            sequence.Pause();
            Assert.True(sequence.IsPaused);
            sequence.Resume();
            Assert.False(sequence.IsPaused);

            sequence.Stop();
            Assert.False(sequence.IsActive);
            Assert.Empty(sequencer.GetSequences());
            Assert.Equal(1, started);
            Assert.Equal(1, stopped);
        }

        [Fact]
        public void Pause_WhenNotPlaying_DoesNothing()
        {
            RenderTestSupport.Bootstrap();
            var sequence = new SequenceImpl(IoC.Get<RuntimeContent>(), Guid.NewGuid(), null);
            var paused = 0;
            sequence.Paused += (s, e) => paused++;

            sequence.Pause();

            Assert.False(sequence.IsPaused);
            Assert.Equal(0, paused);
        }
    }
}
