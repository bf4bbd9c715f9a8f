/*
 * Grants or revokes the basic-operation license for registered requests, depending on whether any
 * current license grant allows basic features. Requests live in one list guarded by _requestLock.
 * Each request's IsGranted mirrors the last GrantLicense or RevokeLicense call sent to its source,
 * so callbacks go out only on changes. Every callback runs while the lock is held.
 */
using System.Collections.Generic;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Licensing.Features;

[SingletonService(typeof(ISoftwareFeatureLicensor<BasicLicenseRequest>), typeof(ISoftwareFeatureLicensorInternal))]
internal sealed class BasicFeatureLicensor : ISoftwareFeatureLicensorInternal, ISoftwareFeatureLicensor<BasicLicenseRequest> {
    private readonly object                         _requestLock     = new();
    private readonly List<BasicLicenseRequest>      _currentRequests = new();

    public bool IsAvailable { get; private set; }

    public void AddLicenseRequest(BasicLicenseRequest request) {
        lock (_requestLock) {
            bool found = false;

            for (int i = 0; i < _currentRequests.Count; i++) {
                // A request from a source already in the list replaces the old one in place, with
                // no callback. Only a new source is granted at once, and only while the feature is
                // available.
                if (_currentRequests[i].Source == request.Source) {
                    _currentRequests[i] = request;
                    found               = true;
                    break;
                }
            }

            if (!found) {
                _currentRequests.Add(request);

                if (IsAvailable) {
                    request.IsGranted = true;
                    request.Source.GrantLicense(request);
                }
            }
        }
    }

    /// <summary>
    /// Removes only the first request of this consumer. RevokeLicense is called only if that
    /// request was granted.
    /// </summary>
    public void RevokeLicenseRequest(ILicenseRequestSource<BasicLicenseRequest> consumer) {
        lock (_requestLock) {
            for (int i = 0; i < _currentRequests.Count; i++) {
                BasicLicenseRequest existingRequest = _currentRequests[i];

                if (existingRequest.Source == consumer) {
                    _currentRequests.RemoveAt(i);

                    if (!existingRequest.IsGranted)
                        break;

                    existingRequest.IsGranted = false;
                    existingRequest.Source.RevokeLicense(existingRequest);
                    break;
                }
            }
        }
    }

    public string Name => "Basic operation";

    public void UpdateFromCurrentLicenses(IReadOnlyList<LicenseGrant> currentLicenses) {
        bool allowsBasicFeatures = false;

        // One grant with AllowsBasicFeatures is enough. An empty list makes the feature
        // unavailable and revokes every granted request.
        foreach (LicenseGrant grant in currentLicenses) {
            if (grant.AllowsBasicFeatures) {
                allowsBasicFeatures = true;
            }
        }

        lock (_requestLock) {
            // Requests are touched only when availability flips, so repeated identical license
            // updates send no callbacks.
            if (IsAvailable != allowsBasicFeatures) {
                IsAvailable = allowsBasicFeatures;
                UpdateRequests();
            }
        }
    }

    /// <summary>
    /// Called with _requestLock held. When available it grants every ungranted request; when not,
    /// it revokes every granted one.
    /// </summary>
    private void UpdateRequests() {
        bool isAvailable = IsAvailable;

        for (int i = 0; i < _currentRequests.Count; i++) {
            BasicLicenseRequest requestInformation = _currentRequests[i];

            if (!isAvailable) {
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

public class BasicLicenseRequest : ISoftwareFeatureRequest {
    public BasicLicenseRequest(ILicenseRequestSource<BasicLicenseRequest> source) {
        Source = source;
    }

    public ILicenseRequestSource<BasicLicenseRequest> Source { get; }

    internal bool IsGranted { get; set; }
}
