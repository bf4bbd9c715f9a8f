using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;
using System;

namespace LicenseSources
{
    [SingletonService(typeof(ILicenseSource))]
    [RequirePlatform(PlatformID.Unix)]
    internal sealed class UnixLicenseSource : ILicenseSource, IDisposable
    {
        private readonly IInstanceInformationProvider informationProvider;
        private readonly InstanceRepositoryPool repositoryPool;

        private LicenseGrant lastGrant;
        private long lastUpdateTime;

        private readonly string licenseId;

        public UnixLicenseSource(
            IInstanceInformationProvider informationProvider,
            InstanceRepositoryPool repositoryPool)
        {
            lastGrant = LicenseGrant.Empty;

            this.informationProvider = informationProvider;
            this.repositoryPool = repositoryPool;
            this.repositoryPool.ClientOnlineInformationReceived += OnClientOnlineInformationReceived;

            this.licenseId = this.informationProvider.InstanceId.ToString();
        }

        public string LicenseId => licenseId;

        public void Dispose()
        {
            repositoryPool.ClientOnlineInformationReceived -= OnClientOnlineInformationReceived;
        }

        public LicenseGrant GetCurrentLicenseGrant()
        {
            return HighResolutionCounter.ClockMicroseconds - lastUpdateTime <= 3 * 60 * 1000 * 1000L
                ? lastGrant
                : LicenseGrant.Empty;
        }

        public bool ShouldCheckRegularly(out int regularCheckPeriodMilliseconds)
        {
            regularCheckPeriodMilliseconds = 30 * 1000;
            return true;
        }

        private void OnClientOnlineInformationReceived(object _, DataHubClientOnlineEventArgs args)
        {
            if (args.InstanceType == (int)TorverexHostType.WebServer &&
                args.InstanceId == informationProvider.InstanceId &&
                args.AdditionalInformation.TryGetValue(
                    SoftwareFeatureInformation.LicenseSummaryKey,
                    out string? licenseSummary))
            {
                var licenseSummaryParts = licenseSummary!.Split(',');
                int dailyHorizon = 0;
                int term = 0;
                bool dashboard = false;
                bool historic = false;
                bool allowMedia = false;
                LicensableFeatures licensableFeatures = 0;
                for (int i = 0; i < licenseSummaryParts.Length; i++)
                {
                    if (licenseSummaryParts[i].Equals(GrantType.Production.ToString(),
                        StringComparison.Ordinal))
                    {
                        dashboard = true;
                    }
                    else if (licenseSummaryParts[i].Equals(GrantType.Interactive.ToString(),
                        StringComparison.Ordinal))
                    {
                        historic = true;
                    }
                    else if (licenseSummaryParts[i].Equals(GrantType.MediaPlayer.ToString(),
                        StringComparison.Ordinal))
                    {
                        allowMedia = true;
                    }
                    else if (licenseSummaryParts[i].StartsWith(GrantType.DailyHorizon.ToString(),
                        StringComparison.Ordinal))
                    {
                        var parts = licenseSummaryParts[i].Split('=', StringSplitOptions.None);
                        if (parts.Length == 2)
                            int.TryParse(parts[1], out dailyHorizon);
                    }
                    else if (licenseSummaryParts[i].StartsWith(GrantType.Term.ToString(),
                        StringComparison.Ordinal))
                    {
                        var parts = licenseSummaryParts[i].Split('=', StringSplitOptions.None);
                        if (parts.Length == 2)
                            int.TryParse(parts[1], out term);
                    }
                    else
                    {
                        foreach (LicensableFeatures feature in (LicensableFeatures[])Enum.GetValues(typeof(LicensableFeatures)))
                        {
                            if (feature == default)
                                continue;
                            if (Array.Exists(licenseSummaryParts, s => s == feature.ToString()))
                                licensableFeatures |= feature;
                        }
                    }
                }
                lastUpdateTime = HighResolutionCounter.ClockMicroseconds;
                lastGrant = new LicenseGrant(
                    licenseId,
                    dashboard,
                    historic,
                    allowMedia,
                    dailyHorizon,
                    term,
                    licensableFeatures);
            }
        }
    }
}
