/*
 * Contract for a named holder of a shared license, refreshed or notified on release.
 */
namespace Torverex.Base.Protection
{
  internal interface ISharedLicensingSource
  {
    string Name { get; }
    bool IsCurrentlySharingLicense { get; }
    void RefreshSharedLicense();
    void NotifyShareLicenseReleased();
  }
}
