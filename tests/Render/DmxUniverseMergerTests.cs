using System;
using System.Linq;
using log4net;
using Torverex.Contracts.Dmx;
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Engine.Core;
using Xunit;

namespace Torverex.Tests.Render
{
    public class DmxUniverseMergerTests
    {
        /// <summary>
        /// The merger logs to the log4net repository named by its hidden string 113, which the host does not create.
        /// </summary>
        private static DmxUniverseMerger NewMerger()
        {
            LogRepositories.Ensure(Torverex.OldRenderEngine.EngineStrings.Get(113));
            return new DmxUniverseMerger(new SystemModel());
        }

        private static (StageState State, DmxRenderResult Buffers) Frame(DmxRendererConfiguration topology, byte value)
        {
            var buffers = new DmxRenderResult(topology);
            foreach (byte[] buffer in buffers.Buffers)
            {
                for (int i = 0; i < buffer.Length; i++) buffer[i] = value;
            }
            var state = new StageState();
            state.SetDetail(topology);
            state.SetDetail(buffers);
            return (state, buffers);
        }

        [Fact]
        public void MergerMergesItsSourceIntoTheRenderedUniverseAndHandsAllOn()
        {
            var merger = NewMerger();
            var first = new DmxOutputUniverse(null, 4, Guid.NewGuid());
            var second = new DmxOutputUniverse(null, 4, Guid.NewGuid());
            var topology = new DmxRendererConfiguration(new ChannelDataRenderer[0], new[] { first, second });

            var channels = new DmxMergeableChannel[4];
            channels[0].SetChannel(10, DmxChannelMergeType.Ignore);
            channels[1].SetChannel(10, DmxChannelMergeType.Copy);
            channels[2].SetChannel(80, DmxChannelMergeType.Htp);
            channels[3].SetChannel(150, DmxChannelMergeType.Htp);
            merger.StartMergeUniverse(second.Id, channels, 0);

            DmxRenderCompleteEventArgs sent = null;
            merger.Rendered += (s, e) => sent = e;
            var frame = Frame(topology, 100);
            merger.RenderOutput(frame.State);

            Assert.NotNull(sent);
            Assert.Equal(new[] { first, second }, sent.Universes);
            Assert.Equal(new byte[] { 100, 100, 100, 100 }, sent.Data[0]);
            Assert.Equal(new byte[] { 100, 10, 100, 150 }, sent.Data[1]);

            // Once stopped, the rendered buffers go out as they are.
            merger.StopMergeUniverse(second.Id);
            frame = Frame(topology, 100);
            merger.RenderOutput(frame.State);
            Assert.Equal(new byte[] { 100, 100, 100, 100 }, sent.Data[1]);
        }

        [Fact]
        public void MergerSendsNothingWithoutRenderedBuffers()
        {
            var merger = NewMerger();
            bool sent = false;
            merger.Rendered += (s, e) => sent = true;
            merger.RenderOutput(new StageState());
            Assert.False(sent);
        }
    }
}
