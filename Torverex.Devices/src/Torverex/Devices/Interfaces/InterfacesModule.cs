/*
 * Autofac module that registers ServiceDiscovery and SymplTraceRepository as single shared
 * instances, resolvable by their concrete types.
 */
using Autofac;
using Torverex.Devices.Interfaces.Protocols.MDns;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Interfaces {
    internal sealed class InterfacesModule : Module {
        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            builder.RegisterType<ServiceDiscovery>().AsSelf().SingleInstance();
            builder.RegisterType<SymplTraceRepository>().AsSelf().SingleInstance();
        }
    }
}
