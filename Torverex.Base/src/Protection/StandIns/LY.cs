// STAND-IN: the PIC dongle driver (a PIC microcontroller on the Raspberry Pi GPIO pins, driven
// through libwiringPi.so) is not part of the repository. This stand-in finds no dongle, so it
// never reports a licence, credits or features.
using System.IO;
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;

namespace Torverex.Base
{
    /// <summary>
    /// PIC dongle device (Unix). Stand-in that finds no dongle: Connect and every check fail.
    /// </summary>
    internal sealed class LY : BY, IPicExtendedAccess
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

        public string GetHardwareId()
        {
            return null;
        }

        public bool GetCurrentInformation(out int sympholightAutomationCredits, out int sympholightDmxCredits, out ulong sympholightFeatures)
        {
            sympholightAutomationCredits = 0;
            sympholightDmxCredits = 0;
            sympholightFeatures = 0;
            return false;
        }

        public string GenerateOrderString(ushort currentAutomationCredits, ushort currentDmxCredits, ulong currentFeatures, ushort orderedAutomationCredits, ushort orderedDmxCredits, ulong orderedFeatures)
        {
            return null;
        }

        public bool SetCreditsFromUpgradeFile(Stream fileStream, out string errorMessage)
        {
            errorMessage = "No dongle found.";
            return false;
        }
    }
}
