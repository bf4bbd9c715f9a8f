/*
 * Immutable record of what one license source allows, including credit counts and feature flags.
 * UnionFrom merges several sources into one grant. LicenseSummary renders a grant as a list of
 * tokens, which ToString joins with commas.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Fundamentals.Licensing;

internal sealed class LicenseGrant {
    /// <summary>
    /// Cache for LicenseSummary, built on first read. All the values it reads are get-only, so the
    /// list never goes stale.
    /// </summary>
    private List<string>? _features;

    public LicenseGrant(string sourceName, bool allowsBasicFeatures, bool allowsContentManagement, bool enableDeveloperMode, int providedDmxCredits, int providedAutomationCredits, LicensableFeatures licensedFeatures) {
        SourceName                = sourceName;
        AllowsBasicFeatures       = allowsBasicFeatures;
        AllowsContentManagement   = allowsContentManagement;
        EnableDeveloperMode       = enableDeveloperMode;
        ProvidedDmxCredits        = providedDmxCredits;
        ProvidedAutomationCredits = providedAutomationCredits;
        LicensedFeatures          = licensedFeatures;
    }

    /// <summary>
    /// Shared grant that allows nothing and has an empty source name.
    /// </summary>
    public static readonly LicenseGrant Empty = new(string.Empty, false, false, false, 0, 0, LicensableFeatures.None);

    public string SourceName { get; }
    public bool AllowsBasicFeatures { get; }
    public bool AllowsContentManagement { get; }
    public bool EnableDeveloperMode { get; }
    public int ProvidedDmxCredits { get; }
    public int ProvidedAutomationCredits { get; }
    public LicensableFeatures LicensedFeatures { get; }

    public IReadOnlyList<string> LicenseSummary {
        get {
            if (_features == null) {
                var features = new List<string>();

                if (AllowsBasicFeatures)
                    features.Add("Basic");

                if (AllowsContentManagement)
                    features.Add("ContentManagement");

                if (EnableDeveloperMode)
                    features.Add("DeveloperMode");

                // Credit counts appear only when positive; zero or negative counts are omitted.
                if (ProvidedDmxCredits > 0)
                    features.Add($"DmxCredits={ProvidedDmxCredits}");

                if (ProvidedAutomationCredits > 0)
                    features.Add($"AutomationCredits={ProvidedAutomationCredits}");

                // Adds the name of every defined enum value other than None that shares any bit
                // with LicensedFeatures.
                foreach (var featureFlag in (LicensableFeatures[])Enum.GetValues(typeof(LicensableFeatures))) {
                    if (featureFlag != LicensableFeatures.None && (LicensedFeatures & featureFlag) != 0)
                        features.Add(featureFlag.ToString());
                }

                _features = features;
            }

            return _features;
        }
    }

    public override string ToString() {
        // For example, a basic grant with 16 DMX credits gives "Basic,DmxCredits=16".
        return string.Join(',', LicenseSummary);
    }

    public static LicenseGrant UnionFrom(IReadOnlyList<LicenseGrant> sourceGrants) {
        string               sourceName                = string.Empty;
        bool                 allowsBasicFeatures       = false;
        bool                 allowsContentManagement   = false;
        bool                 enableDeveloperMode       = false;
        int                  providedDmxCredits        = 0;
        int                  providedAutomationCredits = 0;
        LicensableFeatures licensedFeatures          = LicensableFeatures.None;

        for (int i = 0; i < sourceGrants.Count; i++) {
            LicenseGrant sourceGrant = sourceGrants[i];

            // Names are joined with ", " in list order, e.g. "A, B". While sourceName is still
            // empty, no separator is added, so an empty first name makes the next name start the
            // string.
            sourceName += sourceName.Length == 0 ? sourceGrant.SourceName : ", " + sourceGrant.SourceName;
            // Booleans and flags are ORed and credits summed, so grants of 10 and 6 DMX credits
            // give 16. An empty list yields a new grant equal in value to Empty.
            allowsBasicFeatures       |= sourceGrant.AllowsBasicFeatures;
            allowsContentManagement   |= sourceGrant.AllowsContentManagement;
            enableDeveloperMode       |= sourceGrant.EnableDeveloperMode;
            providedDmxCredits        += sourceGrant.ProvidedDmxCredits;
            providedAutomationCredits += sourceGrant.ProvidedAutomationCredits;
            licensedFeatures          |= sourceGrant.LicensedFeatures;
        }

        return new LicenseGrant(sourceName, allowsBasicFeatures, allowsContentManagement, enableDeveloperMode, providedDmxCredits, providedAutomationCredits, licensedFeatures);
    }
}
