/*
 * Registers the video input module's services with Autofac. Most services are single instances, so
 * the engine, the bus interfaces, the interface types, the repository and the source manager are
 * each shared by everything that resolves them, while live device and descriptor types are created
 * anew for each dependency. Some types are registered both as themselves and as an interface, so
 * that consumers of the concrete class and of the interface receive the same single instance.
 */
using Autofac;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.DeviceManagement.Types;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.Providers;
using Torverex.VideoInput.SourcesManagement;

namespace Torverex.VideoInput
{
    public class VideoInputModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<VideoFrameSizeProvider>()
                   .As<IVideoFrameSizeProvider>()
                   .SingleInstance();

            builder.RegisterType<VideoCaptureFormatProvider>()
                   .As<IVideoCaptureFormatProvider>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceDescriptorProvider>()
                   .As<IVideoSourceDescriptorProvider>()
                   .SingleInstance();

            builder.RegisterType<VideoSourcesInShowProvider>()
                   .As<IVideoSourcesInShowProvider>()
                   .SingleInstance();

            // A single engine instance owns the one video input library, so every consumer of
            // IVideoInputEngine shares it.
            builder.RegisterType<VideoInputEngine>()
                   .As<IVideoInputEngine>()
                   .SingleInstance();

            //NOTE: Must have at least one live device registration for live manager resolution
            builder.RegisterType<RemoteVideoSourceCaptureDevice>()
                   .As<IRemoteVideoSourceCaptureDevice>()
                   .AsSelf()
                   .InstancePerDependency();

            builder.RegisterType<LiveVideoSourceCaptureDeviceInterface>()
                   .AsSelf()
                   .InstancePerDependency();

            builder.RegisterType<FlowRequestLiveDevice>()
                   .AsSelf()
                   .InstancePerDependency();

            // Registered as itself and as its interface with SingleInstance, so consumers of
            // either get the same object; VideoInputTypes takes the concrete class and exposes it
            // through the interface.
            builder.RegisterType<VideoSourceNetworkStreamBusInterface>()
                   .AsSelf()
                   .As<IVideoSourceNetworkStreamBusInterface>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceCaptureDeviceBusInterface>()
                   .AsSelf()
                   .As<IVideoSourceCaptureDeviceBusInterface>()
                   .SingleInstance();

            // The devices manager takes every device handler of the container; this one joins the
            // live capture devices to the capture devices of the show.
            builder.RegisterType<VideoSourceCaptureDeviceInterfaceHandler>()
                   .As<Torverex.Devices.DeviceManagement.IDeviceHandler>()
                   .SingleInstance();

            // Both generators are exposed as IVideoFrameGenerator; Autofac hands out the later
            // registration when a single generator is resolved and both when a collection of them
            // is resolved.
            builder.RegisterType<TestCardGeneratorDevice>()
                   .As<IVideoFrameGenerator>()
                   .SingleInstance();

            builder.RegisterType<VideoFrameGeneratorDevice>()
                   .As<IVideoFrameGenerator>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceInterfaceTypes>()
                   .AsSelf()
                   .As<IVideoSourceInterfaceTypes>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceInterfaceRepository>()
                   .As<IVideoSourceInterfaceRepository>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceFunctionalInterfaceFactory>()
                   .As<IFunctionalInterfaceFactory<IVideoSourceInterface>>()
                   .SingleInstance();

            // Autofac uses the latest registration of a service by default, so a single
            // IVideoSourceInterfaceRepository resolves to this one; OnActivated runs once for the
            // single instance and connects the functional interface factory to it before it is
            // handed out.
            builder.RegisterType<VideoSourceInterfaceRepository>()
                   .As<IVideoSourceInterfaceRepository>()
                   .As<IFunctionalInterfaceRepository<IVideoSourceInterface>>()
                   .SingleInstance()
                   .OnActivated(evnt => evnt.Instance.RegisterInterfaceFactory(
                                        evnt.Context.Resolve<
                                                 IFunctionalInterfaceFactory<IVideoSourceInterface>>()));

            // Resolved as IModuleManagement; its constructor takes the repository and the engine,
            // so building it also builds the engine.
            builder.RegisterType<VideoInputModuleManagement>()
                   .As<IModuleManagement>()
                   .SingleInstance();

            builder.RegisterType<VideoSourceDescriptor>()
                   .As<IVideoSourceDescriptor>()
                   .InstancePerDependency();

            // The engine takes the concrete VideoSourceManager while other consumers may use
            // IVideoSourceManager; both get this one instance.
            builder.RegisterType<VideoSourceManager>()
                   .AsSelf()
                   .As<IVideoSourceManager>()
                   .SingleInstance();
        }
    }
}
