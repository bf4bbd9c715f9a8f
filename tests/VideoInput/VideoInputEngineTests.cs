using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.SourcesManagement;
using Xunit;

namespace Torverex.Tests.VideoInput
{
    public class VideoInputEngineTests
    {
        [Fact]
        public void Start_PublishesEachSourceAsLiveDeviceWithDescriptor()
        {
            var busTypeFactory = Fake<IBusInterfaceTypeFactory>.Of((m, a) => Fake<IBusInterfaceType>.Of());
            var captureBus = new VideoSourceCaptureDeviceBusInterface(busTypeFactory);
            var streamBus = new VideoSourceNetworkStreamBusInterface(busTypeFactory);
            var captureType = Fake<ISystemDeviceType>.Of();
            var types = new VideoSourceInterfaceTypes(Fake<ISystemModel>.Of(),
                                                      Fake<ISystemDeviceTypeFactory>.Of((m, a) => captureType),
                                                      captureBus, streamBus);
            var added = new List<Tuple<ILiveDevice, ISystemDeviceType>>();
            var devicesManager = Fake<IDevicesManager>.Of((m, a) =>
            {
                if (m.Name == nameof(IDevicesManager.AddLiveDevice))
                    added.Add(Tuple.Create((ILiveDevice)a[0], (ISystemDeviceType)a[1]));
                return null;
            });
            var sources = new VideoSourceManager();

            using (var engine = new VideoInputEngine(devicesManager, sources, types, captureBus))
            {
                Assert.True(engine.Start());

                Assert.Equal(2, added.Count);
                Assert.All(added, entry => Assert.Same(captureType, entry.Item2));
                var liveDevices = added.Select(entry => entry.Item1).OfType<ILiveVideoSourceCaptureDeviceInterface>().ToList();
                Assert.Equal(new[] { TestCardGeneratorDevice.TestCardIdentifier, VideoFrameGeneratorDevice.FrameGeneratorIdentifier },
                             liveDevices.Select(device => device.Identifier));
                Assert.Equal(liveDevices.Select(device => device.Identifier), sources.Sources.Select(descriptor => descriptor.Identifier));
                Assert.True(liveDevices.All(device => ((ILiveDevice)device).IsOnline));

                // Job 2: the live device's source delivers frames.
                var remote = (IRemoteVideoSourceCaptureDevice)liveDevices[1].RemoteVideoSourceDevice;
                var frames = new CountdownEvent(2);
                remote.FrameBufferChanged += (s, e) => { if (frames.CurrentCount > 0) frames.Signal(); };
                remote.Enabled = true;
                Assert.True(remote.Play());
                Assert.True(frames.Wait(TimeSpan.FromSeconds(5)));
            }
        }
    }
}
