/*
 * Registers the console host's services with Autofac, each as a single shared instance: the
 * frontend, the lock-based synchronization target, the platform information, the core lifetime
 * manager and the SympholightInstance itself. The platform information and the instance take
 * runtime values, the log directory and the command-line arguments, as named parameters. The first
 * resolution of each must therefore supply those values.
 */
using Autofac;
using Torverex.Base.SingleInstance;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using SympholightCore.AppConfiguration;

namespace SympholightConsole {
    public class SympholightConsoleModule : Module {
        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            builder.RegisterType<SynchronizationTarget>().As<ISynchronizationTarget>().SingleInstance();

            builder.RegisterType<SympholightConsoleFrontend>().As<ISympholightFrontend>().SingleInstance();
            // One registration serves both the named lookup and the default IPlatformInformation,
            // so both return the singleton first created by Main's named resolve.
            builder.Register((c, p) => new PlatformInformationSympholightConsole(c.Resolve<IPathHelper>(), p.Named<string>("logDirectory"))).Named<IPlatformInformation>("SympholightConsole").As<IPlatformInformation>().SingleInstance();
            // Resolving the ENet manager observer on activation starts it whenever the core
            // lifetime manager is first created.
            builder.RegisterType<CoreLifetimeManager>().AsSelf().SingleInstance().OnActivated(e => {
                // Explicitly resolve to get ENetManager running
                e.Context.Resolve<IENetManagerObserver>();
            });
            builder.Register((c, p) => new SympholightInstance(
                p.Named<string[]>("args"),
                c.Resolve<ILogConfiguration>(),
                c.Resolve<ISympholightConfigurationInternal>(),
                c.Resolve<IPlatformInformation>(),
                c.Resolve<IPathHelper>(),
                c.Resolve<ISingleInstanceControl>(),
                c.Resolve<ModelLifetimeManager>(),
                c.Resolve<CoreLifetimeManager>(),
                c.Resolve<ISympholightFrontend>(),
                c.Resolve<ITimezoneUpdateCheck>()
            )).AsSelf().SingleInstance().OnActivated(_ => {
            });
        }
    }
}
