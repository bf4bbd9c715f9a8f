using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Autofac;
using Autofac.Core;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Utils;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
using Torverex.Scripting.Compatibility;
using Torverex.VideoInput;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.LibraryWrapper;
using Xunit;
using LiveVideoModel = Torverex.Content.Model.ColorEffects.Effects.MediaLiveVideoStreamEffect;

namespace Torverex.Tests.VideoInput
{
    /// <summary>
    /// The video input part as <see cref="VideoInputModule"/> wires it, on 025's devices manager and
    /// system model.
    /// </summary>
    public class VideoInputModuleTests
    {
        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private sealed class Setup : IDisposable
        {
            public readonly SystemModel Model = new SystemModel();
            public readonly A.DevicesManager Manager;
            public readonly IContainer Container;

            public Setup()
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule<VideoInputModule>();
                builder.RegisterInstance(Model).As<ISystemModel>();
                builder.RegisterType<SystemDeviceTypeFactory>().As<ISystemDeviceTypeFactory>();
                builder.RegisterType<BusInterfaceTypeFactory>().As<IBusInterfaceTypeFactory>();
                builder.RegisterType<FunctionalInterfaceProvider>().AsSelf().SingleInstance();
                builder.RegisterInstance(new InlineTarget()).As<ISynchronizationTarget>();
                // The devices manager as 025's DevicesModule registers it: it takes the device
                // handlers of the container.
                builder.Register(c => new A.DevicesManager(c.Resolve<ISystemModel>(), c.Resolve<ISynchronizationTarget>(),
                                                           Fake<ISympholightConfigurationInternal>.Of()))
                       .OnActivated(e =>
                       {
                           foreach (var handler in e.Context.Resolve<IEnumerable<IDeviceHandler>>())
                           {
                               e.Instance.RegisterAdapter(handler);
                           }
                       })
                       .AsSelf().As<IDevicesManager>().As<IDevicesManagerInternal>().SingleInstance();
                Container = builder.Build();
                Manager = Container.Resolve<A.DevicesManager>();
            }

            public void Dispose() => Container.Dispose();
        }

        [Fact]
        public void EngineStart_PublishesTheSourcesAsManagedLiveDevicesWithDescriptors()
        {
            using (var setup = new Setup())
            {
                // The module's management starts the engine.
                Assert.True(setup.Container.Resolve<IModuleManagement>().Start());

                var types = setup.Container.Resolve<IVideoSourceInterfaceTypes>();
                var managed = setup.Manager.GetAllManagedInterfaces();
                Assert.Equal(2, managed.Length);
                Assert.All(managed, device => Assert.Same(types.CaptureDeviceInterfaceType, device.DeviceType));
                var identifiers = managed.Select(device => ((ILiveVideoSourceCaptureDeviceInterface)device.LiveDevice).Identifier).ToArray();
                Assert.Equal(new[] { TestCardGeneratorDevice.TestCardIdentifier, VideoFrameGeneratorDevice.FrameGeneratorIdentifier }, identifiers);
                Assert.All(managed, device => Assert.True(device.LiveDevice.IsOnline));

                var descriptors = setup.Container.Resolve<IVideoSourceManager>().Sources;
                Assert.Equal(identifiers, descriptors.Select(descriptor => descriptor.Identifier));
                Assert.All(descriptors, descriptor => Assert.False(string.IsNullOrEmpty(descriptor.Name)));
            }
        }

        [Fact]
        public void ModuleStop_ThenStart_RunsTheEngineAgain()
        {
            using (var setup = new Setup())
            {
                var management = setup.Container.Resolve<IModuleManagement>();
                Assert.True(management.Start());
                Assert.True(management.Stop());
                Assert.False(setup.Container.Resolve<IVideoInputEngine>().IsRunning);

                Assert.True(management.Start());
                Assert.True(setup.Container.Resolve<IVideoInputEngine>().IsRunning);
            }
        }

        [Fact]
        public void LiveVideoEffect_RendersThePixelsOfTheTestCardSourceInTheShow()
        {
            using (var setup = new Setup())
            {
                var types = setup.Container.Resolve<IVideoSourceInterfaceTypes>();
                Assert.True(setup.Container.Resolve<IModuleManagement>().Start());

                // The test card is added to the show.
                var testCard = setup.Manager.GetAllManagedInterfaces()
                                    .Single(device => ((ILiveVideoSourceCaptureDeviceInterface)device.LiveDevice).Identifier == TestCardGeneratorDevice.TestCardIdentifier);
                setup.Manager.CreateSystemDevice(testCard, Guid.Empty);
                // The show offers it as a video source.
                var descriptor = Assert.Single(setup.Container.Resolve<IVideoSourcesInShowProvider>().GetVideoSourcesInShow());
                Assert.Equal(TestCardGeneratorDevice.TestCardIdentifier, descriptor.Identifier);

                MediaVideoSourceProperty.Type.VideoSourceInterfaceTypes = types;
                MediaVideoSourceProperty.Type.SystemModel = setup.Model;
                var design = new DesignTimeContent("Show");
                var spec = design.CreateObject(LiveVideoModel.Type);
                spec.SetPropertyValue(LiveVideoModel.PropertyVideoSource, descriptor);
                var runtime = new RuntimeContent();
                runtime.Register(new MediaLiveVideoStreamEffectFactory(new ValueBufferManager<ProPhotoColor>(3), setup.Manager, types));
                var effect = (IRenderEffect<Vector2D, ProPhotoColor>)runtime.Create(spec);
                var remote = ((ILiveVideoSourceInterface)testCard.LiveDevice).RemoteVideoSourceDevice;
                // Added to the show, the source got the default format of the show (1080p).
                Assert.Equal(1920, (int)remote.CaptureFormat.FrameSize.Width);
                var frames = new CountdownEvent(2);
                EventHandler counter = (s, e) => { if (frames.CurrentCount > 0) frames.Signal(); };
                remote.FrameBufferChanged += counter;
                try
                {
                    effect.UpdateSize(new Vector2D(1, 1));
                    // Left and right end of the colour bars (top rows), and a position beside the image.
                    effect.UpdateTargetPositions(new[] { new Vector2D(0.02, 0.9), new Vector2D(0.98, 0.9), new Vector2D(1.5, 0.9) });

                    // The effect starts the source when it is prepared.
                    effect.Prepare(0, 10000000);
                    Assert.True(frames.Wait(TimeSpan.FromSeconds(10)), "the test card delivered no frames");

                    // A frame arriving between Prepare and Render leaves that frame unrendered
                    // (null); the next one renders.
                    IValueBuffer<ProPhotoColor> buffer = null;
                    for (var attempt = 0; attempt < 50 && buffer == null; attempt++)
                    {
                        effect.Prepare(100000, 10000000);
                        buffer = effect.Render(100000, 10000000, 0, 3);
                        effect.AfterUpdate();
                    }
                    Assert.NotNull(buffer);
                    var left = buffer.Data[0];
                    var right = buffer.Data[1];
                    var beside = buffer.Data[2];
                    buffer.Release();

                    // White or yellow on the left, blue or black on the right.
                    Assert.Equal(1f, left.A);
                    Assert.Equal(1f, left.R);
                    Assert.Equal(1f, left.G);
                    Assert.Equal(0f, right.R);
                    Assert.Equal(0f, right.G);
                    // Beside the image the effect is transparent.
                    Assert.Equal(0f, beside.A);
                }
                finally
                {
                    remote.FrameBufferChanged -= counter;
                    RuntimeContentObject.SafeRelease((RuntimeContentObject)(object)effect);
                }
            }
        }

        [Fact]
        public void NetworkStreamWithUnassignedAddress_ReportsItselfOffline()
        {
            using (var setup = new Setup())
            {
                var stream = Fake<IRemoteVideoSourceNetworkStreamDevice>.Of((m, a) =>
                    m.Name == "get_RemoteNetworkInterface" ? new IPEndPoint(IPAddress.None, 5000) : m.Name == "get_Name" ? "Stream" : null);

                var device = setup.Container.Resolve<FlowRequestLiveDevice>(new TypedParameter(typeof(IRemoteVideoSourceNetworkStreamDevice), stream));

                Assert.Equal(LiveDeviceType.VideoInput, ((ILiveDevice)device).DeviceType);
                Assert.Equal(IPAddress.None, device.Identifier);
                Assert.False(((ILiveDevice)device).IsOnline);
            }
        }
    }
}
