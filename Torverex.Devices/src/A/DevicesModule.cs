/*
 * Registers ServiceDiscovery and SymplTraceRepository with Autofac as single instances, so each
 * container hands out one shared object of each type.
 */
using Autofac;
using Torverex.Devices.Interfaces.Protocols.MDns;
using Torverex.Devices.Interfaces.SymplTrace;

namespace A
{
	internal sealed class DevicesModule : Autofac.Module
	{
		public DevicesModule()
		{
		}

		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<ServiceDiscovery>().AsSelf().SingleInstance();
            builder.RegisterType<SymplTraceRepository>().AsSelf().SingleInstance();
		}
	}
}
