/*
 * Registers the old render engine's services with Autofac as single instances, and sets the engine
 * core's update interval from configuration when it is activated.
 */
using Autofac;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Providers;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer;

namespace Torverex.OldRenderEngine
{
    public class OldRenderEngineModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<RuntimeContentProvider>().As<IRuntimeContentProvider>().SingleInstance();
            builder.RegisterType<DmxUniverseMerger>().As<IDmxUniverseMerger>().SingleInstance();
            builder.RegisterType<FixtureDeviceTypeRegistration>().As<IFixtureDeviceTypeRegistration>().SingleInstance();
            builder.RegisterType<ChannelGroupSpecsManager>().AsSelf().SingleInstance();

            // On activation the configured EngineFps sets UpdateInterval to 1000000 divided by
            // fps. Zero falls back to the engine's MaximumEngineFps, and any value above 60 is
            // capped at 60; for example, 25 gives 40000.
            builder.RegisterType<EngineCore>().As<IEngineCoreInternal>().SingleInstance().OnActivated(e =>
            {
                var configuration = e.Context.Resolve<ISympholightConfigurationInternal>();
                var fps = configuration.EngineFps;
                if(fps == 0)
                {
                    fps = e.Instance.MaximumEngineFps;
                }
                else if (fps > 60)
                {
                    fps = 60;
                }
                e.Instance.UpdateInterval = 1000000 / fps;
            });
        }
    }
}
