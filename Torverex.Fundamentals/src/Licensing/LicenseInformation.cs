/*
 * Singleton, publicly readable snapshot of the effective license, writable only inside the
 * assembly. Members marked JsonIgnore are left out of JSON output. Code that changes the values
 * must call OnLicenseInformationUpdated afterwards to raise LicenseInformationUpdated.
 */
using System;
using System.Text.Json.Serialization;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Licensing;

[SingletonService(typeof(LicenseInformation))]
public sealed class LicenseInformation {
    public string SourceName { get; internal set; } = string.Empty;
    public bool IsLicensed { get; internal set; }
    public string LicenseSummary { get; internal set; } = string.Empty;

    [JsonIgnore]
    public bool EnableDeveloperMode { get; internal set; }

    public int DmxCredits { get; internal set; }

    [JsonIgnore]
    public int AutomationCredits { get; internal set; }

    [JsonIgnore]
    public LicensableFeatures LicensedFeatureFlags { get; internal set; }

    public event EventHandler? LicenseInformationUpdated;

    internal void OnLicenseInformationUpdated() {
        LicenseInformationUpdated?.Invoke(this, EventArgs.Empty);
    }
}
