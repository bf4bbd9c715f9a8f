namespace Torverex.Base.Protection
{
  internal interface ISharedLicensingService
  {
    /// <summary>
    /// Tries to share the license. This will only be shared when the sharing service is running on the device identified by <paramref name="licensingSource" />.
    /// If <paramref name="refreshOnly" /> is set to <see langword="false" />, the sharing will be successful if there is no active sharing at the moment or the active sharing already is the one identified by <paramref name="licensingSource" />.
    /// If <paramref name="refreshOnly" /> is <see langword="true" />, the sharing will only be successful if there is currently an active sharing and it is already the one identified by <paramref name="licensingSource" />.
    /// In a successful case, the license level and the number of dmx credits is returned in the respective parameters which can be used for protection purposes by the source.
    /// </summary>
    bool TryShareLicense(ISharedLicensingSource licensingSource, LicenseLevel licenseLevel, int dmxCredits, bool refreshOnly);
    /// <summary>
    /// Returns the source that currently holds the shared license.
    /// </summary>
    ISharedLicensingSource GetCurrentSharingSource();
    /// <summary>
    /// Ends the sharing held by licensingSource.
    /// </summary>
    void ReleaseShareLicense(ISharedLicensingSource licensingSource);
    /// <summary>
    /// Returns the device's own license level and DMX credits, independent of any sharing.
    /// </summary>
    LicenseLevel GetNonSharedLicenseLevel(out int dmxCredits);
  }
}
