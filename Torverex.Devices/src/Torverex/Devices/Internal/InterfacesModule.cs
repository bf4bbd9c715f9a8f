/*
 * Autofac module that registers ServiceDiscovery and SymplTraceRepository by their own type, each
 * as one shared instance per container.
 */
using Autofac;
using Torverex.Devices.Interfaces.Protocols.MDns;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Internal;

internal sealed class InterfacesModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		base.Load(builder);
		builder.RegisterType<ServiceDiscovery>().AsSelf().SingleInstance();
		builder.RegisterType<SymplTraceRepository>().AsSelf().SingleInstance();
	}
}
