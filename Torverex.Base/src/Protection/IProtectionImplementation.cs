/*
 * Contract for a protection backend that reports the license level and credit counts through out
 * parameters, and whether to poll regularly at a suggested interval.
 */
namespace Torverex.Base.Protection
{
  internal interface IProtectionImplementation
  {
    bool UpdateInformation(out LicenseLevel currentLicenseLevel, out int dmxCredits);
    bool UpdateInformation(out LicenseLevel currentLicenseLevel, out int automationCredits, out int dmxCredits, out ulong features);
    bool ShouldCheckRegularly(out int suggestedInterval);
  }
}
