/*
 * Loads a firmware catalog once per process from an XML manifest embedded in this assembly, and
 * answers update questions for ENet devices from it. The static constructor keeps only the catalog
 * entries whose firmware file is also embedded under the shared resource-name prefix.
 * HasNewerFirmware and GetFirmware both walk that list in catalog order. Each filters by device
 * type, hardware type and the major number of the installed version, and acts on the first entry
 * that fits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
   internal static class ENetFirmwareProvider
   {
      /// <summary>
      /// Read-only view over the list that the static constructor fills. It is empty when the
      /// manifest is missing.
      /// </summary>
      internal static System.Collections.ObjectModel.ReadOnlyCollection<ENetFirmwareCollectionEntry> FirmwareCollectionEntries
      {
         get;
      }
      private const string FirmwareXmlLocation = "Torverex.Devices.Interfaces.Protocols.ENet.Firmware.Firmwares.xml";
      private const string FirmwareLocationPrefix = "Torverex.Devices.Interfaces.Protocols.ENet.Firmware.";

      static ENetFirmwareProvider()
      {
         var entries = new List<ENetFirmwareCollectionEntry>();

         // AsReadOnly wraps the list rather than copying it, so entries added below still show
         // through this property. If an exception occurs, whatever was added before it stays.
         FirmwareCollectionEntries = entries.AsReadOnly();
         var resourceNames = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());

         if (!resourceNames.Contains(FirmwareXmlLocation))
         {
            return;
         }

         try
         {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwareXmlLocation))
            {
               ENetFirmwareCollection collection = ENetFirmwareCollection.FromXml(stream);

               if (collection?.Firmwares != null)
               {
                  for (int i = 0; i < collection.Firmwares.Count; i++)
                  {
                     ENetFirmwareCollectionEntry entry = collection.Firmwares[i];

                     // Entries that name a firmware file which is not embedded are dropped, so
                     // GetFirmware can later open every listed file by name.
                     if (entry != null && resourceNames.Contains(FirmwareLocationPrefix + entry.FileName))
                     {
                        entries.Add(entry);
                     }
                  }
               }
            }
         }
         catch (Exception)
         {
         }
      }

      internal static bool HasNewerFirmware(ENetDeviceType deviceType, SymplHardwareType symplType, IVersionNo previousVersion, out bool isCriticalUpdate, out IVersionNo newerVersion)
      {
         isCriticalUpdate = false;
         newerVersion = VersionNo.Empty;

         bool isDevMode = IoC.Get<IProtectionService>().LicenseLevel == LicenseLevel.DeveloperLicense;

         for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
         {
            ENetFirmwareCollectionEntry entry = FirmwareCollectionEntries[i];

            // The first entry matching both types and the version range decides the result, and
            // later entries are not consulted.
            if (entry.DeviceType == deviceType && entry.SymplHardwareType == symplType)
            {
               int minVersion;

               // Both bounds are inclusive and apply only when the text parses as an integer, so a
               // blank bound means no limit. With minimum "2" and maximum "4", an installed major
               // of 1 or 5 skips the entry, and a major of 3 keeps it.
               if (int.TryParse(entry.MinimumMatchingPreviousVersion, out minVersion) &&
                  previousVersion.Major < minVersion)
               {
                  continue;
               }

               int maxVersion;

               if (int.TryParse(entry.MaximumMatchingPreviousVersion, out maxVersion) &&
                  previousVersion.Major > maxVersion)
               {
                  continue;
               }

               VersionNo parsedVersion;
               bool isParsed = VersionNo.TryParse(entry.Version, out parsedVersion);
               // newerVersion holds whatever TryParse produced, even when that version is not
               // newer.
               newerVersion = parsedVersion;
               if (isParsed && newerVersion.CompareTo(previousVersion) > 0)
               {
                  isCriticalUpdate = entry.IsCritical;
                  return true;
               }

               // With a developer license the match counts as an update even when its version is
               // not newer, and isCriticalUpdate stays false.
               if (isDevMode)
               {
                  return true;
               }

               return false;
            }
         }
         return false;
      }

      internal static Stream GetFirmware(ENetDeviceType deviceType, SymplHardwareType symplType, IVersionNo previousVersion)
      {
         // Uses the same range filter as HasNewerFirmware but checks it before the types. Returns
         // null when no entry fits.
         for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
         {
            ENetFirmwareCollectionEntry entry = FirmwareCollectionEntries[i];

            int minVersion;

            if (int.TryParse(entry.MinimumMatchingPreviousVersion, out minVersion) &&
               previousVersion.Major < minVersion)
            {
               continue;
            }

            int maxVersion;

            if (int.TryParse(entry.MaximumMatchingPreviousVersion, out maxVersion) &&
               previousVersion.Major > maxVersion)
            {
               continue;
            }

            if (entry.DeviceType == deviceType && entry.SymplHardwareType == symplType)
            {
               return Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwareLocationPrefix + entry.FileName);
            }
         }

         return null;
      }
   }
}
