using Autofac;

namespace Torverex.Base
{
    /// <summary>
    /// Autofac module that registers the <see cref="IDebugger"/> over the dongle support of
    /// <see cref="SympholightDongleModule"/>.
    /// </summary>
    internal class DebuggerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<Debugger>().As<IDebugger>().SingleInstance();
        }
    }
}
