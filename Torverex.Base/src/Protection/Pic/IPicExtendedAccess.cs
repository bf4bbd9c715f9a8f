using System;
using System.IO;

namespace Torverex.Base.Protection.Pic
{
    /// <summary>
    /// Extends the IPicAccess interface by types necessary to get features and credits
    /// </summary>
    public interface IPicExtendedAccess
    {
        /// <summary>
        /// Returns the hardware ID of the dongle as Base-32 string
        /// </summary>
        /// <returns>Capital letters and numbers HWID or NULL</returns>
        String GetHardwareId();

        /// <summary>
        /// Returns all infos about a dongle that can be fetched
        /// </summary>
        /// <returns>True if infos were retrieved succesfully, false if an error occurred</returns>
        Boolean GetCurrentInformation(out Int32 sympholightAutomationCredits,
            out Int32 sympholightDmxCredits, out UInt64 sympholightFeatures);

        /// <summary>
        /// Generates a dongle order string for requesting an update from resellers.
        /// </summary>
        /// <param name="currentAutomationCredits">Dongle's current automation credits limit</param>
        /// <param name="currentDmxCredits">Dongle's current lighting credits limit</param>
        /// <param name="currentFeatures">Dongle's current features</param>
        /// <param name="orderedAutomationCredits">New numbers for automation credits</param>
        /// <param name="orderedDmxCredits">New numbers for lighting credits</param>
        /// <param name="orderedFeatures">New sympholight features</param>
        /// <returns>A string that can be copied to the notepad/word or sent by mail</returns>
        String GenerateOrderString(UInt16 currentAutomationCredits, UInt16 currentDmxCredits,
            UInt64 currentFeatures, UInt16 orderedAutomationCredits, UInt16 orderedDmxCredits,
            UInt64 orderedFeatures);

        /// <summary>
        /// Set credits via file.
        /// </summary>
        /// <param name="fileStream">The upgrade file stream</param>
        /// <param name="errorMessage">Set error message to a reason for failure (not directly in native language, but always in English!)</param>
        /// <returns>True if file could be read and data is in a valid format</returns>
        bool SetCreditsFromUpgradeFile(Stream fileStream, out string errorMessage);
    }
}
