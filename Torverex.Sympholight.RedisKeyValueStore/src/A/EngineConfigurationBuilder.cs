/*
 * Creates per-instance engine configurations. Each BuildConfiguration call builds a new TTE from
 * the given instance id and the three collaborators supplied at construction. It then seeds that
 * object with defaults for the instance name, the Enet MAC and IP blacklists and whitelists, log
 * level, OpenCL and rendering switches, render target, channel merge method and frame rate. The
 * collaborators are shared by every configuration this builder produces, but each call returns a
 * fresh object.
 */
namespace A
{
    using System;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.KeyValueStore;
    using Torverex.Contracts.Internal.PublishSubscribe;
    using log4net.Core;

    internal class EngineConfigurationBuilder : IEngineConfigurationBuilder
    {
        private readonly IStoredConfigurationAccessor configurationAccessor;

        private readonly IGlobalEngineConfiguration globalConfiguration;

        private readonly ITypeAnalyzer typeAnalyzer;

        /// <summary>
        /// Throws ArgumentNullException for any null collaborator, because each one is handed on to
        /// every configuration built later.
        /// </summary>
        public EngineConfigurationBuilder(IStoredConfigurationAccessor configurationAccessor, IGlobalEngineConfiguration globalConfiguration, ITypeAnalyzer typeAnalyzer)
        {
            if (configurationAccessor == null)
            {
                throw new ArgumentNullException(LTE.H(33175));
            }

            if (globalConfiguration == null)
            {
                throw new ArgumentNullException(LTE.H(33192));
            }

            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(LTE.H(32333));
            }

            this.configurationAccessor = configurationAccessor;
            this.globalConfiguration = globalConfiguration;
            this.typeAnalyzer = typeAnalyzer;
        }

        public IEngineConfiguration BuildConfiguration(Torverex.Contracts.Internal.IEngineInstanceId id)
        {
            IEngineConfiguration configuration = new TTE(id, this.configurationAccessor, this.globalConfiguration, this.typeAnalyzer);
            // The instance name defaults to the id's string form, so a null id fails here at the
            // latest.
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.InstanceNamePropertyIdentifier, id.ToString());
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacBlacklistPropertyIdentifier, string.Empty);
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacWhitelistPropertyIdentifier, string.Empty);
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpBlacklistPropertyIdentifier, string.Empty);
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpWhitelistPropertyIdentifier, string.Empty);
            // Uses log4net's Level.Info name in lower case, which gives "info".
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, Level.Info.Name.ToLowerInvariant());
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.DisableOpenClPropertyIdentifier, false);
            // Enum defaults are stored as member-name strings such as "OpenGl" and "DmxLtp", not
            // as numbers. The d suffix below makes the frame rate the double 30.0.
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.RenderTargetPropertyIdentifier, Enum.GetName(typeof(RenderTarget), RenderTarget.OpenGl));
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.ChannelMergeMethodPropertyIdentifier, Enum.GetName(typeof(ChannelMergeMethod), ChannelMergeMethod.DmxLtp));
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.FrameRatePropertyIdentifier, 30d);
            configuration.SetPropertyDefaultValue(EngineConfigurationProperties.DisableRenderingPropertyIdentifier, false);

            return configuration;
        }
    }
}
