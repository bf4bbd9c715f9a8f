namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Identifiers of the engine configuration properties kept in the store.
	/// </summary>
	public static class EngineConfigurationProperties
	{
		public const string InstanceNamePropertyIdentifier = "InstanceName";

		public const string EnetMacBlacklistPropertyIdentifier = "EnetMacBlacklist";

		public const string EnetMacWhitelistPropertyIdentifier = "EnetMacWhitelist";

		public const string EnetIpBlacklistPropertyIdentifier = "EnetIpBlacklist";

		public const string EnetIpWhitelistPropertyIdentifier = "EnetIpWhitelist";

		public const string MinimumLogLevelPropertyIdentifier = "MinimumLogLevel";

		public const string DisableOpenClPropertyIdentifier = "DisableOpenCl";

		public const string RenderTargetPropertyIdentifier = "RenderTarget";

		public const string ChannelMergeMethodPropertyIdentifier = "ChannelMergeMethod";

		public const string FrameRatePropertyIdentifier = "FrameRate";

		public const string DisableRenderingPropertyIdentifier = "DisableRendering";
	}
}
