/*
 * Loads, once at type initialization, a read-only list of firmware entries from an XML resource
 * embedded in the executing assembly. Only entries whose image file is also embedded are kept.
 * IsUpdateAvailable and GetFirmwareImage both search that shared list by device type, Sympholight
 * hardware type and a range on the current major version. Any failure while loading is swallowed,
 * which leaves the list empty or partly filled.
 */
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	internal static class ENetFirmware
	{
		private static readonly ReadOnlyCollection<ENetFirmwareCollectionEntry> firmwareCollectionEntries;

		static ENetFirmware()
		{
			List<ENetFirmwareCollectionEntry> list = new List<ENetFirmwareCollectionEntry>();
            // AsReadOnly wraps the live list rather than copying it, so entries added below show
            // through the field. Assigning the field first also keeps it non-null if loading
            // throws.
            firmwareCollectionEntries = list.AsReadOnly();
			// Resource names are read once here. They are used to check both that the collection
			// exists and that each entry's image exists.
			List<string> list2 = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
			if (list2.Contains("Torverex.Devices.Native.Management.Firmware.FirmwareCollection.xml"))
			{
				try
				{
					using (var xmlStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Torverex.Devices.Native.Management.Firmware.FirmwareCollection.xml"))
					{
                        ENetFirmwareCollection enetFirmwareCollection = ENetFirmwareCollection.FromXml(xmlStream);
						if (enetFirmwareCollection != null && enetFirmwareCollection.Firmwares != null)
						{
							for (int i = 0; i < enetFirmwareCollection.Firmwares.Count; i++)
							{
								ENetFirmwareCollectionEntry enetFirmwareCollectionEntry = enetFirmwareCollection.Firmwares[i];
								// Null entries and entries whose image is not embedded are
								// dropped, so each listed entry names an existing resource.
								if (enetFirmwareCollectionEntry != null && list2.Contains("Torverex.Devices.Native.Management.Firmware." + enetFirmwareCollectionEntry.FileName))
								{
									list.Add(enetFirmwareCollectionEntry);
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		internal static ReadOnlyCollection<ENetFirmwareCollectionEntry> FirmwareCollectionEntries
		{
			get
			{
				return firmwareCollectionEntries;
			}
		}

		internal static bool IsUpdateAvailable(ENetDeviceType deviceType, SymplHardwareType hardwareType, IVersionNo currentVersion, out bool isCritical, out IVersionNo newVersion)
		{
			isCritical = false;
            newVersion = Torverex.Devices.ENet.Protocol.VersionNo.Empty;
			// Under a Developer license, a matching entry reports an update even when its version
			// is not newer.
			bool flag = IoC.Get<LicenseProvider>().LicenseLevel == LicenseLevel.Developer;
			for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
			{
				var enetFirmwareCollectionEntry = FirmwareCollectionEntries[i];
				if (enetFirmwareCollectionEntry.DeviceType == deviceType && enetFirmwareCollectionEntry.SymplHardwareType == hardwareType)
				{
					int num;
					// The bounds are compared only with the major version, and a missing or
					// non-numeric bound is ignored. For example, with Min 3 and Max 5, current
					// major 4 matches, while major 6 is skipped and the search goes on.
					if (!int.TryParse(enetFirmwareCollectionEntry.MinimumMatchingPreviousVersion, out num) || currentVersion.Major >= num)
					{
						int num2;
						if (!int.TryParse(enetFirmwareCollectionEntry.MaximumMatchingPreviousVersion, out num2) || currentVersion.Major <= num2)
						{
							// The first entry matching type and range decides the result; later
							// entries are never checked. Only here is isCritical taken from the
							// entry.
							if (Torverex.Devices.ENet.Protocol.VersionNo.TryParse(enetFirmwareCollectionEntry.Version, out newVersion) && newVersion.CompareTo(currentVersion) > 0)
							{
								isCritical = enetFirmwareCollectionEntry.IsCritical;
								return true;
							}
							if (flag)
							{
								// In this case newVersion keeps whatever TryParse set, and
								// isCritical stays false.
								return true;
							}
							return false;
						}
					}
				}
			}
			// No entry matched both the type and the major-version range.
			return false;
		}

		/// <summary>
		/// Uses the same type and range test as IsUpdateAvailable but compares no version. It
		/// returns the stream of the first matching entry, which this method never disposes.
		/// </summary>
		internal static Stream GetFirmwareImage(ENetDeviceType deviceType, SymplHardwareType hardwareType, IVersionNo currentVersion)
		{
			for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
			{
				var enetFirmwareCollectionEntry = FirmwareCollectionEntries[i];
				int num;
				if (!int.TryParse(enetFirmwareCollectionEntry.MinimumMatchingPreviousVersion, out num) || currentVersion.Major >= num)
				{
					int num2;
					if (!int.TryParse(enetFirmwareCollectionEntry.MaximumMatchingPreviousVersion, out num2) || currentVersion.Major <= num2)
					{
						if (enetFirmwareCollectionEntry.DeviceType == deviceType && enetFirmwareCollectionEntry.SymplHardwareType == hardwareType)
						{
							return Assembly.GetExecutingAssembly().GetManifestResourceStream("Torverex.Devices.Native.Management.Firmware." + enetFirmwareCollectionEntry.FileName);
						}
					}
				}
			}
			// Null when no entry matches, so callers must check before reading.
			return null;
		}
	}
}
