using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Engine.Core;
using Xunit;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class DmxDispatcherTests
    {
        internal sealed class RecordingDmxInterface : IDmxInterface
        {
            public readonly List<(byte[][] Data, long OutputTime, uint FrameId, int[] PortMapping)> Scheduled = new();
            public readonly List<uint> Finalized = new();

            public ISystemDevice Device => null;
            public Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice LiveInterface => null;
            public int NumPorts => 2;
            public event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived { add { } remove { } }

            public bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
            {
                Scheduled.Add((dmxData.Select(b => (byte[])b.Clone()).ToArray(), outputTime, frameId, (int[])portMapping.Clone()));
                return true;
            }

            public void FinalizeUpdates(long outputTime, uint frameId) { Finalized.Add(frameId); }
            public void UpdateFromBusInterface(IAttributeAccessorBase attribute) { }
            public void UpdatePortTypeFromBusInterface(IBusInterface port) { }
        }

        private static StageState RenderedFrame(DmxRendererConfiguration topology, byte value)
        {
            var buffers = new DmxRenderResult(topology);
            foreach (byte[] buffer in buffers.Buffers)
            {
                for (int i = 0; i < buffer.Length; i++) buffer[i] = value;
            }
            var state = new StageState();
            state.SetDetail(topology);
            state.SetDetail(buffers);
            return state;
        }

        [Fact]
        public void DispatcherSchedulesMappedUniversesAndLicenceGateZeroesThem()
        {
            IoC.BootstrapApplication();
            try
            {
                var dispatcher = new DmxDispatcher();
                var dmxInterface = new RecordingDmxInterface();
                var first = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                var second = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                DispatchableDmxInterface mapping = dispatcher.AddInterface(dmxInterface);
                mapping.MapUniverse(0, second);
                mapping.MapUniverse(5, first); // no such port: ignored

                // The same topology for both frames keeps the snapshot and its frame counter.
                var topology = new DmxRendererConfiguration(new ChannelDataRenderer[0], new[] { first, second });
                dispatcher.DispatchOutput(1000, RenderedFrame(topology, 200));
                dispatcher.DispatchOutput(2000, RenderedFrame(topology, 200));

                Assert.Equal(2, dmxInterface.Scheduled.Count);
                var frame = dmxInterface.Scheduled[1];
                Assert.Equal(2000, frame.OutputTime);
                Assert.Equal(1u, frame.FrameId);
                // Port 0 carries the second rendered universe, port 1 nothing.
                Assert.Equal(new[] { 1, -1 }, frame.PortMapping);
                Assert.Equal(new uint[] { 0, 1 }, dmxInterface.Finalized);
                // No dongle here, so the licence stays below level 0x11 and every channel goes out
                // as zero.
                Assert.All(frame.Data, buffer => Assert.All(buffer, b => Assert.Equal(0, b)));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void DisabledDispatcherSendsNothingUntilEnabledAgain()
        {
            IoC.BootstrapApplication();
            try
            {
                var dispatcher = new DmxDispatcher();
                var dmxInterface = new RecordingDmxInterface();
                var universe = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                dispatcher.AddInterface(dmxInterface).MapUniverse(0, universe);
                var topology = new DmxRendererConfiguration(new ChannelDataRenderer[0], new[] { universe });

                dispatcher.Enabled = false;
                dispatcher.DispatchOutput(1000, RenderedFrame(topology, 200));
                Assert.Empty(dmxInterface.Scheduled);

                dispatcher.Enabled = true;
                dispatcher.DispatchOutput(2000, RenderedFrame(topology, 200));
                Assert.Equal(2000, Assert.Single(dmxInterface.Scheduled).OutputTime);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
