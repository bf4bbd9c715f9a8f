// STAND-IN: the HASP dongle driver (Windows, vendor runtime) is not part of the repository. This
// stand-in finds no dongle, so it never reports a licence, credits or features.
using System.IO;
using Torverex.Base.Protection;

namespace Torverex.Base
{
    /// <summary>
    /// HASP dongle device (Windows). Stand-in that finds no dongle: Connect and every check fail.
    /// </summary>
    internal sealed class VY : BY, IHaspExtendedAccess
    {
        public bool Connect(out int delay)
        {
            delay = 0;
            return false;
        }

        public bool CheckLicense(out LicenseLevel licenseLevel, out int dmxCredits)
        {
            licenseLevel = LicenseLevel.NotLicensed;
            dmxCredits = 0;
            return false;
        }

        public bool CheckLicense(out LicenseLevel licenseLevel, out int automationCredits, out int dmxCredits, out ulong sympholightDongleFeatures)
        {
            automationCredits = 0;
            sympholightDongleFeatures = 0;
            return this.CheckLicense(out licenseLevel, out dmxCredits);
        }

        public uint? GetDongleId()
        {
            return null;
        }

        public bool GetCurrentInformation(out bool isProgrammerEnterpriseDongle, out bool isDeveloperDongle, out int lasAutomationCredits, out int lasDmxCredits, out int sympholightAutomationCredits, out int sympholightDmxCredits, out ulong sympholightFeatures)
        {
            isProgrammerEnterpriseDongle = false;
            isDeveloperDongle = false;
            lasAutomationCredits = 0;
            lasDmxCredits = 0;
            sympholightAutomationCredits = 0;
            sympholightDmxCredits = 0;
            sympholightFeatures = 0;
            return false;
        }

        public string GenerateCreditsFeaturesOrderString(uint haspId, ushort currentAutomationCredits, ushort currentDmxCredits, ulong currentFeatures, ushort orderedAutomationCredits, ushort orderedDmxCredits, ulong orderedFeatures)
        {
            return null;
        }

        public string GenerateCreditsOrderString(uint haspId, ushort currentAutomationCredits, ushort currentDmxCredits, ushort orderedAutomationCredits, ushort orderedDmxCredits)
        {
            return null;
        }

        public bool SetCreditsFromUpgradeFile(Stream fileStream, out string errorMessage)
        {
            errorMessage = "No dongle found.";
            return false;
        }

        public bool SetCredits(int? lasAutomationCredits, int? lasDmxCredits, int? sympholightAutomationCredits, int? sympholightDmxCredits, ulong? sympholightFeatures)
        {
            return false;
        }
    }
}
