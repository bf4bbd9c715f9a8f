/*
 * Autofac module that registers one ITimer implementation chosen from the running platform:
 * WindowsTimer for the Windows family IDs, LinuxTimer for Unix, and ThreadingTimer otherwise,
 * including MacOSX.
 */
namespace Torverex.Base.Timing {
    using System;

    using Autofac;

    sealed class WinTimerModule : Module {
        public WinTimerModule() {
        }

        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            switch(Environment.OSVersion.Platform) {
            case PlatformID.Win32NT:
            case PlatformID.WinCE:
            case PlatformID.Xbox:
                // Registered without a lifetime, so under Autofac's default each resolve gets a
                // new timer instance.
                builder.RegisterType<WindowsTimer>().As<ITimer>();
                break;
            case PlatformID.Unix:
                builder.RegisterType<LinuxTimer>().As<ITimer>();
                break;
            default:
                builder.RegisterType<ThreadingTimer>().As<ITimer>();
                break;
            }
        }
    }
}
