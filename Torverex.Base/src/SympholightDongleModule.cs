/*
 * Registers the dongle license services with Autofac: the device manager as a single instance
 * under EY, CY and IStartable so the container calls its Start, a single JY as IDirectXCapsUi, the
 * shared-license device, and one hardware device type chosen by the operating system platform.
 * Since the manager receives every BY registration as an IEnumerable, it ends up with the shared
 * device plus LY on Unix or VY on Windows-family platforms, and only the shared device elsewhere.
 */
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;
using Torverex.Devices;
using Autofac;
using System;

namespace Torverex.Base
{
    /// <summary>
    /// Autofac module for Sympholight's dongle support.
    /// </summary>
    internal class SympholightDongleModule : Module
    {
        /// <summary>
        /// Creates a new SympholightDongleModule.
        /// </summary>
        public SympholightDongleModule()
        {
        }
        /// <summary>
        /// Loads configuration for Sympholight dongles.
        /// </summary>
        /// <param name="builder">The <see cref="ContainerBuilder"/> to update.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // The base Module.Load runs before the registrations below are added.
            base.Load(builder);

            // Registered as a single instance so the same object serves as EY, CY and IStartable,
            // and Start runs once for it.
            builder.RegisterType<ProtectionDeviceManager>()
                .As<EY>()
                .As<CY>()
                .As<Autofac.IStartable>()
                .SingleInstance();
            builder.RegisterType<JY>()
                .As<IDirectXCapsUi>()
                .SingleInstance();
            // Always registered, so the manager gets this BY on every platform.
            builder.RegisterType<SharedLicenseDevice>()
                .As<BY>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // The Unix platform value selects LY, which also serves IPicExtendedAccess.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                    builder.RegisterType<LY>()
                        .As<BY>()
                        .As<IPicExtendedAccess>()
                        .AsImplementedInterfaces()
                        .SingleInstance();
                    break;
            }
            // Any Windows-family platform value, plus WinCE and Xbox, selects VY, which also
            // serves IHaspExtendedAccess.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    builder.RegisterType<VY>()
                        .As<BY>()
                        .As<IHaspExtendedAccess>()
                        .AsImplementedInterfaces()
                        .SingleInstance();
                    break;
            }
        }
    }
}
