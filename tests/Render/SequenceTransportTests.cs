using System;
using System.Linq;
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

        [Fact]
        public void PlayingASequenceStopsTheOthersOfItsMutexGroupOnly()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new MutexGroupFactory());
                var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
                var design = new DesignTimeContent("Show");
                var group = design.CreateObject(MutexGroup.Type);
                group.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, 3);
                runtime.Create(group);
                SequenceImpl Create(int mutexId)
                {
                    var spec = design.CreateObject(Sequence.Type);
                    spec.SetPropertyValue(Sequence.PropertyExcludeCollection, mutexId);
                    var sequence = (SequenceImpl)runtime.Create(spec);
                    sequence.Sequencer = sequencer;
                    return sequence;
                }
                SequenceImpl first = Create(3), second = Create(3), outside = Create(0);

                first.Play();
                outside.Play();
                second.Play();

                Assert.False(first.IsActive);
                Assert.True(second.IsActive);
                Assert.True(outside.IsActive);
                Assert.Equal(new[] { outside, second }, sequencer.GetSequences().OrderBy(s => s == second));
                Assert.Same(second, Assert.Single(((MutexGroupImpl)second.MutexGroup).Sequences));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void GoToCueMovesToTheCueStartAndNextCuePassesCuesMarkedToSkip()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new SequenceCueFactory());
                var design = new DesignTimeContent("Show");
                var cues = new[] { 1000000L, 2000000L, 500000L, 3000000L }.Select(length =>
                {
                    var cue = design.CreateObject(SequenceCue.Type);
                    cue.SetPropertyValue(SequenceCue.PropertyLength, length);
                    return cue;
                }).ToArray();
                cues[2].SetPropertyValue(SequenceCue.PropertyIsSkipStopPosition, false);
                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cues));
                var sequence = (SequenceImpl)runtime.Create(spec);

                Assert.Equal(6500000L, sequence.LengthMicroseconds);
                sequence.GoToCue(sequence.Cues[1]);
                Assert.Equal(1000000L, sequence.PositionMicroseconds);
                Assert.Same(sequence.Cues[1], sequence.CurrentCue);

                // The third cue is marked to be passed over by NextCue.
                sequence.GoToNextCue();
                Assert.Same(sequence.Cues[3], sequence.CurrentCue);
                Assert.Equal(3500000L, sequence.PositionMicroseconds);
                sequence.GoToPreviousCue();
                Assert.Same(sequence.Cues[2], sequence.CurrentCue);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void PreviousCueGoesBackOneCueWithinTheThresholdElseRestartsTheCurrentCue()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new SequenceCueFactory());
                var design = new DesignTimeContent("Show");
                var cues = new[] { 1000000L, 2000000L, 3000000L, 1000000L }.Select(length =>
                {
                    var cue = design.CreateObject(SequenceCue.Type);
                    cue.SetPropertyValue(SequenceCue.PropertyLength, length);
                    return cue;
                }).ToArray();
                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cues));
                var sequence = (SequenceImpl)runtime.Create(spec);

                // At the start of the third cue: back to the second.
                sequence.GoToCue(sequence.Cues[2]);
                sequence.PreviousCue(1500000);
                Assert.Same(sequence.Cues[1], sequence.CurrentCue);
                Assert.Equal(1000000L, sequence.PositionMicroseconds);

                // 1.6 s into the second cue (set in microseconds): the second cue starts over.
                sequence.Position = 2600000;
                Assert.Same(sequence.Cues[1], sequence.CurrentCue);
                sequence.PreviousCue(1500000);
                Assert.Same(sequence.Cues[1], sequence.CurrentCue);
                Assert.Equal(1000000L, sequence.PositionMicroseconds);

                // The first cue has none before it: it starts over.
                sequence.Position = 200000;
                sequence.PreviousCue(1500000);
                Assert.Equal(0L, sequence.PositionMicroseconds);

                // A stopped sequence plays from its start position.
                sequence.StartPosition = 3500000;
                sequence.Play();
                Assert.Same(sequence.Cues[2], sequence.CurrentCue);
                Assert.Equal(3500000L, sequence.PositionMicroseconds);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
