using Autofac;

namespace Torverex.Base.Protection
{
    /// <summary>
    /// Autofac module for the protection service and its protection implementations.
    /// </summary>
    internal sealed class ProtectionModule : Module
    {
        /// <summary>
        /// Registers the protection service; Autofac starts it when the container is built.
        /// </summary>
        /// <param name="builder">The <see cref="ContainerBuilder"/> to update.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<ProtectionService>()
                .As<IProtectionService>()
                .As<ISharedLicensingService>()
                .As<IStartable>()
                .SingleInstance();
            // The network-shared licence is the only protection implementation in this stack.
            builder.RegisterType<SharedLicenseProtection>()
                .As<IProtectionImplementation>()
                .SingleInstance();
        }
    }
}
