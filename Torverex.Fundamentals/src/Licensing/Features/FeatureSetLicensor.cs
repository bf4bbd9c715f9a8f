/*
 * Grants requests for sets of optional software features. UpdateFromCurrentLicenses ORs the
 * feature flags of every grant that allows basic features. A request is granted only while basic
 * features are allowed and every flag it requires is among the licensed ones. The request list,
 * availability and licensed flags share one lock, and Grant/Revoke callbacks run while it is held.
 */
using System.Collections.Generic;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Licensing.Features;

[SingletonService(typeof(ISoftwareFeatureLicensor<FeatureSetRequest>), typeof(ISoftwareFeatureLicensorInternal))]
internal sealed class FeatureSetLicensor : ISoftwareFeatureLicensorInternal, ISoftwareFeatureLicensor<FeatureSetRequest> {
    private readonly object                           _requestLock     = new();
    private readonly List<FeatureSetRequest>          _currentRequests = new();
    /// <summary>
    /// Union of LicensedFeatures from grants that allow basic features; each request's
    /// RequiredFeatures is tested against it.
    /// </summary>
    private LicensableFeatures                      _currentlyAvailableFeatures;

    public bool IsAvailable { get; private set; }

    public void AddLicenseRequest(FeatureSetRequest request) {
        lock (_requestLock) {
            // Duplicates are judged by the request object rather than by source, so one source may
            // hold several requests. A request already in the list is ignored.
            if (!_currentRequests.Contains(request)) {
                _currentRequests.Add(request);

                // Subset test: if A|B is required and only A is licensed, the mask gives A, which
                // is not equal to A|B, so there is no grant until B is licensed.
                if (IsAvailable && (request.RequiredFeatures & _currentlyAvailableFeatures) == request.RequiredFeatures) {
                    request.IsGranted = true;
                    request.Source.GrantLicense(request);
                }
            }
        }
    }

    public void RevokeLicenseRequest(ILicenseRequestSource<FeatureSetRequest> consumer) {
        lock (_requestLock) {
            // Iterates backwards so RemoveAt doesn't shift entries not yet visited. Every request
            // of the consumer is removed, and each granted one is revoked.
            for (int i = _currentRequests.Count - 1; i >= 0; i--) {
                FeatureSetRequest requestInformation = _currentRequests[i];

                if (requestInformation.Source == consumer) {
                    _currentRequests.RemoveAt(i);

                    if (requestInformation.IsGranted) {
                        requestInformation.IsGranted = false;
                        requestInformation.Source.RevokeLicense(requestInformation);
                    }
                }
            }
        }
    }

    public string Name => "Software Features";

    public void UpdateFromCurrentLicenses(IReadOnlyList<LicenseGrant> currentLicenses) {
        bool                allowsBasicFeatures             = false;
        LicensableFeatures licensedFeatures = LicensableFeatures.None;

        foreach (LicenseGrant grant in currentLicenses) {
            if (grant.AllowsBasicFeatures) {
                allowsBasicFeatures  =  true;
                licensedFeatures     |= grant.LicensedFeatures;
            }
        }

        lock (_requestLock) {
            // Reevaluates when either availability or the flag set changes, for example when a
            // feature is gained while basic features stay allowed.
            if (IsAvailable != allowsBasicFeatures || _currentlyAvailableFeatures != licensedFeatures) {
                IsAvailable                 = allowsBasicFeatures;
                _currentlyAvailableFeatures = licensedFeatures;
                UpdateRequests();
            }
        }
    }

    private void UpdateRequests() {
        bool                isAvailable       = IsAvailable;
        LicensableFeatures licensedFeatures = _currentlyAvailableFeatures;

        for (int i = 0; i < _currentRequests.Count; i++) {
            FeatureSetRequest requestInformation = _currentRequests[i];

            // Not allowing basic features revokes every request, whatever its flags.
            if (!isAvailable || (requestInformation.RequiredFeatures & licensedFeatures) != requestInformation.RequiredFeatures) {
                // we must give the license back
                if (requestInformation.IsGranted) {
                    requestInformation.IsGranted = false;
                    requestInformation.Source.RevokeLicense(requestInformation);
                }
            }
            else if (!requestInformation.IsGranted) {
                requestInformation.IsGranted = true;
                requestInformation.Source.GrantLicense(requestInformation);
            }
        }
    }
}

public sealed class FeatureSetRequest : ISoftwareFeatureRequest {
    public FeatureSetRequest(ILicenseRequestSource<FeatureSetRequest> source, LicensableFeatures requiredFeatures) {
        // A request must name at least one feature and must include none of the BasicFeatures
        // bits.
        if (requiredFeatures == LicensableFeatures.None || ((requiredFeatures & LicensableFeatures.BasicFeatures) != 0))
            throw new System.ArgumentOutOfRangeException(nameof(requiredFeatures));

        Source           = source;
        RequiredFeatures = requiredFeatures;
    }

    public ILicenseRequestSource<FeatureSetRequest> Source { get; }

    public LicensableFeatures RequiredFeatures { get; }

    internal bool IsGranted { get; set; }
}
