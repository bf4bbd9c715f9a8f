/*
 * Shares DMX output credits among license requests. UpdateFromCurrentLicenses sums the credits of
 * grants that allow basic features. DistributeCredits then walks the request list in order, grants
 * each request whose cost still fits in the remaining credits, revokes those that no longer fit,
 * and records consumed and total required credits. Add and Revoke change the list and redistribute
 * under the same lock, and every callback runs while that lock is held.
 */
using System.Collections.Generic;
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Licensing.Features;

[SingletonService(typeof(ISoftwareFeatureLicensor<DmxLicenseRequest>), typeof(ISoftwareFeatureLicensorInternal), typeof(IDmxFeatureLicensor))]
internal sealed class DmxFeatureLicensor : ISoftwareFeatureLicensorInternal, ISoftwareFeatureLicensor<DmxLicenseRequest>, IDmxFeatureLicensor {
    private readonly object                                  _requestLock     = new();
    private readonly List<DmxLicenseRequest>                 _currentRequests = new();

    public int AvailableCredits { get; private set; }

    /// <summary>
    /// Sum of the costs of the requests that got credits in the last distribution.
    /// </summary>
    public int ConsumedCredits { get; private set; }

    /// <summary>
    /// Sum over all listed requests, granted or not. When RequiredCredits exceeds AvailableCredits,
    /// the difference is the shortfall.
    /// </summary>
    public int RequiredCredits { get; private set; }

    public bool IsAvailable { get; private set; }

    public void AddLicenseRequest(DmxLicenseRequest request) {
        lock (_requestLock) {
            bool found = false;

            for (int i = 0; i < _currentRequests.Count; i++) {
                // Replacing the request of a known source keeps its list position, and so its
                // priority in DistributeCredits.
                if (_currentRequests[i].Source == request.Source) {
                    _currentRequests[i] = request;
                    found               = true;
                    break;
                }
            }

            if (!found) {
                _currentRequests.Add(request);

                // A new zero-credit request can be granted directly and skip redistribution,
                // because it adds nothing to consumed or required credits.
                if (request.RequiredCredits == 0 && IsAvailable) {
                    // give it a zero license
                    request.IsGranted = true;
                    request.Source.GrantLicense(request);
                    return;
                }
            }

            // Reached for replacements, for new requests that cost credits, and for zero-credit
            // requests while the feature is unavailable.
            DistributeCredits();
        }
    }

    public void RevokeLicenseRequest(ILicenseRequestSource<DmxLicenseRequest> consumer) {
        lock (_requestLock) {
            bool found = false;

            for (int i = 0; i < _currentRequests.Count; i++) {
                DmxLicenseRequest existingRequest = _currentRequests[i];

                if (existingRequest.Source == consumer) {
                    found = true;
                    _currentRequests.RemoveAt(i);

                    if (!existingRequest.IsGranted)
                        break;

                    existingRequest.IsGranted = false;
                    existingRequest.Source.RevokeLicense(existingRequest);
                    break;
                }
            }

            // Redistributes only if something was removed, which may free credits for requests
            // further down the list.
            if (found) {
                DistributeCredits();
            }
        }
    }

    public string Name => "DMX Output";

    public void UpdateFromCurrentLicenses(IReadOnlyList<LicenseGrant> currentLicenses) {
        bool allowsBasicFeatures = false;
        int  providedCredits     = 0;

        foreach (LicenseGrant grant in currentLicenses) {
            if (grant.AllowsBasicFeatures) {
                allowsBasicFeatures =  true;
                // Credits from grants without basic features are ignored. For example, a basic
                // grant with 16 credits plus a non-basic one with 32 yields 16.
                providedCredits     += grant.ProvidedDmxCredits;
            }
        }

        lock (_requestLock) {
            if (IsAvailable != allowsBasicFeatures || AvailableCredits != providedCredits) {
                IsAvailable      = allowsBasicFeatures;
                AvailableCredits = providedCredits;
                DistributeCredits();
            }
        }
    }

    private void DistributeCredits() {
        bool isAvailable       = IsAvailable;
        int  availableCredits  = AvailableCredits;
        int  consumedCredits   = 0;
        int  totalRequired     = 0;

        // Greedy in list order: a request that doesn't fit is skipped, and the walk continues. For
        // example, with 10 credits and requests costing 6, 5 and 3, the 6 is granted (4 left), the
        // 5 is refused and the 3 is granted (1 left). That gives ConsumedCredits 9 and
        // RequiredCredits 14.
        for (int i = 0; i < _currentRequests.Count; i++) {
            DmxLicenseRequest requestInformation = _currentRequests[i];

            totalRequired += requestInformation.RequiredCredits;

            if (!isAvailable) {
                // take away any license we may have previously given
                if (requestInformation.IsGranted) {
                    requestInformation.IsGranted = false;
                    requestInformation.Source.RevokeLicense(requestInformation);
                }
            }
            else if (requestInformation.RequiredCredits <= availableCredits) {
                availableCredits -= requestInformation.RequiredCredits;
                consumedCredits  += requestInformation.RequiredCredits;

                if (!requestInformation.IsGranted) {
                    // grant the license, since we now can afford it
                    requestInformation.IsGranted = true;
                    requestInformation.Source.GrantLicense(requestInformation);
                }
            }
            else {
                if (requestInformation.IsGranted) {
                    // take back the license, since we no longer have credits for it
                    requestInformation.IsGranted = false;
                    requestInformation.Source.RevokeLicense(requestInformation);
                }
            }
        }

        ConsumedCredits = consumedCredits;
        RequiredCredits = totalRequired;
    }
}

public sealed class DmxLicenseRequest : ISoftwareFeatureRequest {
    public DmxLicenseRequest(ILicenseRequestSource<DmxLicenseRequest> source, int requiredCredits) {
        // Negative costs are rejected; DistributeCredits would otherwise add them to the remaining
        // credits.
        if (requiredCredits < 0)
            throw new System.ArgumentOutOfRangeException(nameof(requiredCredits));

        Source          = source;
        RequiredCredits = requiredCredits;
    }

    public ILicenseRequestSource<DmxLicenseRequest> Source { get; }

    public int RequiredCredits { get; }

    internal bool IsGranted { get; set; }
}
