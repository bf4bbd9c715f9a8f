using Autofac;

namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// This module registers the DMX credit settings that the <see cref="CreditManager"/> reads.
    /// </summary>
    internal sealed class DmxCreditSettingsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One shared instance, so the credit count set from the licence is the one every
            // credit manager sees.
            builder.RegisterType<DmxCreditSettings>().AsSelf().SingleInstance();
        }
    }
}
