using System.Linq;
using Autofac;
using log4net;
using Torverex.Base;
using Torverex.Content.Model;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// Registers the runtime content for the render tests while 023's own module is not in the
    /// build yet (the engine core takes it from the container).
    /// </summary>
    public sealed class RenderTestModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RuntimeContent>().AsSelf().SingleInstance().IfNotRegistered(typeof(RuntimeContent));
            // The DMX bus interface types of the fixture library take their factory from the container
            // (025's DevicesModule, which is not in the build yet, registers it).
            builder.RegisterType<Torverex.Devices.Configuration.Types.BusInterfaceTypeFactory>()
                .As<Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceTypeFactory>().SingleInstance()
                .IfNotRegistered(typeof(Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceTypeFactory));
        }
    }

    internal static class RenderTestSupport
    {
        /// <summary>
        /// Builds the container (the log4net repositories "Log" and "Notify" that the engine's threads and effects log to
        /// are made by <see cref="LogRepositories"/>).
        /// </summary>
        public static void Bootstrap()
        {
            IoC.BootstrapApplication();
        }
    }
}
