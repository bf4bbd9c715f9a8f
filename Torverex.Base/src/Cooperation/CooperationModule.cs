/*
 * Autofac module registering LoneWarriors as the single shared ICooperationServer without
 * overriding an existing default registration.
 */
using Autofac;

namespace Torverex.Base.Cooperation
{
  internal sealed class CooperationModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      base.Load(builder);

      builder.RegisterType<LoneWarriors>().As<ICooperationServer>().SingleInstance().PreserveExistingDefaults();
    }
  }
}
