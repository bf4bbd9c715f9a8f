using System.Collections.Generic;

namespace Torverex.Fundamentals.Licensing;

/// <summary>
/// A source of licences (dongle, licence file, licence of another instance).
/// </summary>
internal interface ILicenseSource {
    /// <summary>
    /// Gets the id the licence is bound to.
    /// </summary>
    string LicenseId { get; }

    /// <summary>
    /// Reads the licence that the source currently grants, or null if none.
    /// </summary>
    LicenseGrant? GetCurrentLicenseGrant();

    /// <summary>
    /// Tells whether the source must be read again regularly, and how often.
    /// </summary>
    /// <param name="suggestedInterval">The interval in milliseconds.</param>
    bool ShouldCheckRegularly(out int suggestedInterval);
}

/// <summary>
/// Access to a licence source that can order and install licence upgrades.
/// </summary>
public interface IExtendedLicenseSourceAccess {
    /// <summary>
    /// Builds the order string for a licence upgrade.
    /// </summary>
    string GenerateLicenseOrderString(string orderDetails, string userData);

    /// <summary>
    /// Installs a licence upgrade file.
    /// </summary>
    bool UpgradeLicense(byte[] fileData, out string resultMessage);
}

/// <summary>
/// A request for a licensed feature.
/// </summary>
public interface ISoftwareFeatureRequest {
}

/// <summary>
/// The party that requests a feature and is told when it is granted or revoked.
/// </summary>
public interface ILicenseRequestSource<in TRequest> where TRequest : ISoftwareFeatureRequest {
    void GrantLicense(TRequest request);

    void RevokeLicense(TRequest request);
}

/// <summary>
/// Grants or revokes requests of one feature kind according to the current licences.
/// </summary>
public interface ISoftwareFeatureLicensor<TRequest> where TRequest : ISoftwareFeatureRequest {
    bool IsAvailable { get; }

    void AddLicenseRequest(TRequest request);

    void RevokeLicenseRequest(ILicenseRequestSource<TRequest> consumer);
}

/// <summary>
/// The licensing service's side of a feature licensor.
/// </summary>
internal interface ISoftwareFeatureLicensorInternal {
    string Name { get; }

    bool IsAvailable { get; }

    void UpdateFromCurrentLicenses(IReadOnlyList<LicenseGrant> currentLicenses);
}

/// <summary>
/// The DMX credits of the current licences.
/// </summary>
public interface IDmxFeatureLicensor {
    int AvailableCredits { get; }

    int ConsumedCredits { get; }

    int RequiredCredits { get; }
}
