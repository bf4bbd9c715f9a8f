/*
 * Builds per-instance engine configurations. Each call wraps the injected stored-configuration
 * accessor, the shared global configuration and the type analyzer in a new EngineConfiguration for
 * the given instance id. It then seeds a fixed set of default property values before returning it.
 * The three collaborators are captured once in the constructor and reused for every configuration
 * built, so all instances read the same global configuration. Enum-valued defaults are stored as
 * their member-name strings.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net.Core;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    class EngineConfigurationBuilder : IEngineConfigurationBuilder
    {
        private readonly IStoredConfigurationAccessor _accessor;
        private readonly IGlobalEngineConfiguration _globalEngineConfiguration;
		private readonly ITypeAnalyzer _typeAnalyzer;

		/// <summary>
		/// All three dependencies are checked up front, so a null fails here with
		/// ArgumentNullException naming the parameter rather than later inside BuildConfiguration.
		/// </summary>
		public EngineConfigurationBuilder(IStoredConfigurationAccessor accessor, IGlobalEngineConfiguration globalEngineConfiguration, ITypeAnalyzer typeAnalyzer)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

			if (globalEngineConfiguration == null)
			{
				throw new ArgumentNullException(nameof(globalEngineConfiguration));
			}

			if (typeAnalyzer == null)
			{
				throw new ArgumentNullException(nameof(typeAnalyzer));
			}

			_accessor = accessor;
            _globalEngineConfiguration = globalEngineConfiguration;
			_typeAnalyzer = typeAnalyzer;
		}

        public IEngineConfiguration BuildConfiguration(IEngineInstanceId id)
        {
			// A fresh configuration object is created on each call and nothing is cached, so two
			// calls with the same id yield two independent objects.
			IEngineConfiguration configuration = new EngineConfiguration(id, _accessor, _globalEngineConfiguration, _typeAnalyzer);

			// The instance name defaults to the id's string form, and the four address filter
			// lists default to empty strings.
			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.InstanceNamePropertyIdentifier,
				id.ToString());

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacBlacklistPropertyIdentifier, string.Empty);

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacWhitelistPropertyIdentifier, string.Empty);

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpBlacklistPropertyIdentifier, string.Empty);

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpWhitelistPropertyIdentifier, string.Empty);

			// This is log4net's Info level name in lower case, so the stored default is "info".
			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier,
				Level.Info.Name.ToLowerInvariant());

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.DisableOpenClPropertyIdentifier, false);

			// Enum.GetName yields the member name, for example "live_content" here and
			// "dynamic_priority_blending" below, so these defaults are strings rather than enum
			// values.
			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.RenderTargetPropertyIdentifier,
				System.Enum.GetName(typeof(RenderTarget), RenderTarget.live_content));

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.ChannelMergeMethodPropertyIdentifier,
				System.Enum.GetName(typeof(ChannelMergeMethod), ChannelMergeMethod.dynamic_priority_blending));

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.FrameRatePropertyIdentifier, 30.0d);

			configuration.SetPropertyDefaultValue(EngineConfigurationProperties.DisableRenderingPropertyIdentifier, false);

			return configuration;
        }
    }
}
