/*
 * Autofac module that registers BlendedEffectFactory as the single shared
 * IStoredObjectFactory<BlendedEffect>, the factory that EffectRepository's constructor takes.
 */
using Autofac;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.OldRenderEngine.Repository
{
    public class EffectsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<BlendedEffectFactory>().As<IStoredObjectFactory<BlendedEffect>>().SingleInstance();
        }
    }

}
