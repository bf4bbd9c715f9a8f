/*
 * Registers DataCollector as the IDataCollector implementation when an Autofac container builder
 * loads this module.
 */
using A;
using Autofac;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Dependency injection module.
    /// </summary>
    internal sealed class DataCollectorDependencies : Module
    {
        /// <inheritdoc/>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // SingleInstance makes every resolve of IDataCollector return the same DataCollector
            // for the container's lifetime.
            builder.RegisterType<DataCollector>().As<IDataCollector>().SingleInstance();
        }
    }
}
