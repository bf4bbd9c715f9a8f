/*
 * Derives a license grant from online-status messages that arrive through the instance repository
 * pool, instead of querying anything itself. The event handler accepts only messages of one
 * instance type carrying this instance's id. It parses their comma-separated "LicenseStatus" entry
 * into a grant and records when it arrived. GetCurrentLicenseGrant returns that grant while it is
 * no older than three minutes. The constructor subscribes to the event and Dispose detaches it.
 */
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Fundamentals.Timing;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Linq;

namespace Torverex.HostedService.Licensing.Sympholight;

[SingletonService(typeof(ILicenseSource))]
[RequirePlatform(PlatformID.Unix)]
internal sealed class SympholightLicenseSource : ILicenseSource, IDisposable
{
    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly InstanceRepositoryPool _instanceRepositoryPool;
    /// <summary>
    /// ClockMicroseconds at the last accepted message; the cached grant is Empty until the first
    /// message arrives.
    /// </summary>
    private long _lastLicenseReceivedTimestamp;
    private LicenseGrant _lastLicenseGrant = LicenseGrant.Empty;

    public SympholightLicenseSource(IInstanceInformationProvider instanceInformationProvider, InstanceRepositoryPool instanceRepositoryPool)
    {
        _instanceInformationProvider = instanceInformationProvider;
        _instanceRepositoryPool = instanceRepositoryPool;
        _instanceRepositoryPool.ClientOnlineInformationReceived += HandleInstanceRepositoryPoolClientOnlineInformationReceived;
        LicenseId = _instanceInformationProvider.InstanceId.ToString();
    }

    public string LicenseId { get; }

    public void Dispose()
    {
        _instanceRepositoryPool.ClientOnlineInformationReceived -= HandleInstanceRepositoryPoolClientOnlineInformationReceived;
    }

    /// <summary>
    /// 180000000 µs is 180 s; 200 s after the last message, this returns Empty.
    /// </summary>
    public LicenseGrant? GetCurrentLicenseGrant()
    {
        // Waring: Hardcoded timeout (3 minutes)
        return HighResolutionCounter.ClockMicroseconds - _lastLicenseReceivedTimestamp <= 180000000L ? _lastLicenseGrant : LicenseGrant.Empty;
    }

    public bool ShouldCheckRegularly(out int suggestedInterval)
    {
        // Warning: Hardcoded interval (30 seconds)
        suggestedInterval = 30000;
        // Regular checks are always requested; at a 30 s interval, an expired grant is noticed
        // within 30 s of its expiry.
        return true;
    }

    private void HandleInstanceRepositoryPoolClientOnlineInformationReceived(object sender, DataHubClientOnlineEventArgs e)
    {
        // Messages from other instance types or other instances are ignored.
        if (e.InstanceType == "e:cue SYMPHOLIGHT" && e.InstanceId == _instanceInformationProvider.InstanceId)
        {
            // A message without this entry leaves the previous grant and its timestamp in place,
            // so the grant can still expire.
            if (e.AdditionalInformation.TryGetValue("LicenseStatus", out var value))
            {
                // "Basic,DmxCredits=512,AutomationCredits=16" yields basic features, 512 DMX
                // credits and 16 automation credits.
                var licenseStatusEntries = value.Split(',');

                var automationCredits = 0;
                var dmxCredits = 0;

                var basicFeatures = false;
                var contentManagement = false;
                var developerMode = false;

                var features = (LicensableFeatures)0L;

                for (var i = 0; i < licenseStatusEntries.Length; i++)
                {
                    if (licenseStatusEntries[i].Equals("Basic", StringComparison.Ordinal))
                    {
                        basicFeatures = true;
                    }
                    else if (licenseStatusEntries[i].Equals("ContentManagement", StringComparison.Ordinal))
                    {
                        contentManagement = true;
                    }
                    else if (licenseStatusEntries[i].Equals("DeveloperMode", StringComparison.Ordinal))
                    {
                        developerMode = true;
                    }
                    else if (licenseStatusEntries[i].StartsWith("DmxCredits", StringComparison.Ordinal))
                    {
                        // Matched by prefix; the value must follow a single '='. An unparseable
                        // value such as "DmxCredits=abc" sets 0, while an entry without '=' keeps
                        // the earlier value.
                        var split = licenseStatusEntries[i].Split('=');
                        if (split.Length == 2)
                        {
                            int.TryParse(split[1], out dmxCredits);
                        }
                    }
                    else if (licenseStatusEntries[i].StartsWith("AutomationCredits", StringComparison.Ordinal))
                    {
                        var split = licenseStatusEntries[i].Split('=');
                        if (split.Length == 2)
                        {
                            int.TryParse(split[1], out automationCredits);
                        }
                    }
                    else
                    {
                        // Any other entry starts a scan of every flag's name against the whole
                        // entry list. Features are therefore matched by exact enum name, and
                        // repeated scans only OR in the same flags again.
                        foreach (var flag in (LicensableFeatures[])Enum.GetValues(typeof(LicensableFeatures)))
                        {
                            if (flag != LicensableFeatures.None && licenseStatusEntries.Contains(flag.ToString()))
                            {
                                features |= flag;
                            }
                        }
                    }
                }

                // Each accepted message replaces the grant completely, so anything the message
                // leaves out falls back to its default.
                _lastLicenseReceivedTimestamp = HighResolutionCounter.ClockMicroseconds;
                _lastLicenseGrant = new LicenseGrant("SYMPHOLIGHT", basicFeatures, contentManagement, developerMode, dmxCredits, automationCredits, features);
            }
        }
    }
}
