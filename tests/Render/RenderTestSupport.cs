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
        }
    }

    internal static class RenderTestSupport
    {
        /// <summary>
        /// Builds the container and creates the log4net repository "Log" that the engine's threads
        /// log to (the host creates only "Logger").
        /// </summary>
        public static void Bootstrap()
        {
            if (!LogManager.GetAllRepositories().Any(r => r.Name == "Log"))
            {
                LogManager.CreateRepository("Log");
            }
            IoC.BootstrapApplication();
        }
    }
}
