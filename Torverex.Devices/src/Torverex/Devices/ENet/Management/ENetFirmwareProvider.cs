/*
 * Loads a catalogue of firmware images embedded in this assembly and picks the image that suits a
 * given device. The static constructor reads the collection XML resource once. It keeps only the
 * entries whose image file is also embedded. IsUpdateAvailable and OpenFirmwareStream then scan
 * those entries in order and act on the first one that matches the device type, the hardware type
 * and the current major version range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torverex.Base;
using Torverex.Base.Logging;
using Torverex.Base.Protection;
using Torverex.Base.Time;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Maxxyz.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Management;

internal static class ENetFirmwareProvider
{
	/// <summary>
	/// Read-only wrapper over the list filled in the static constructor. It is created before the
	/// list is filled, and entries added afterwards show through it because it wraps the list.
	/// </summary>
	private static readonly ReadOnlyCollection<ENetFirmwareCollectionEntry> firmwareCollectionEntries;

	internal static ReadOnlyCollection<ENetFirmwareCollectionEntry> FirmwareCollectionEntries => firmwareCollectionEntries;

	static ENetFirmwareProvider()
	{
		List<ENetFirmwareCollectionEntry> list = new List<ENetFirmwareCollectionEntry>();
		firmwareCollectionEntries = list.AsReadOnly();
		List<string> list2 = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
		if (list2.Contains("Torverex.Devices.ENet.Management.FirmwareCollection.xml"))
		{
			// Any exception while reading or parsing ends loading silently and keeps the entries
			// already added. A missing XML resource leaves the collection empty.
			try
			{
				using Stream xmlStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Torverex.Devices.ENet.Management.FirmwareCollection.xml");
				ENetFirmwareCollection eNetFirmwareCollection = ENetFirmwareCollection.FromXml(xmlStream);
				if (eNetFirmwareCollection?.Firmwares != null)
				{
					for (int i = 0; i < eNetFirmwareCollection.Firmwares.Count; i++)
					{
						ENetFirmwareCollectionEntry eNetFirmwareCollectionEntry = eNetFirmwareCollection.Firmwares[i];
						// Null entries, and entries whose file name has no matching embedded
						// resource, are dropped, so every stored entry names an embedded resource.
						if (eNetFirmwareCollectionEntry != null && list2.Contains("Torverex.Devices.ENet.Management.Resources." + eNetFirmwareCollectionEntry.FileName))
						{
							list.Add(eNetFirmwareCollectionEntry);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

	internal static bool IsUpdateAvailable(ENetDeviceType deviceType, SymplHardwareType hardwareType, VersionNo currentVersion, out bool isCritical, out VersionNo newerVersion)
	{
		isCritical = false;
		newerVersion = VersionNo.Empty;
		bool isPartner = IoC.Get<IProtectionService>().LicenseLevel == LicenseLevel.MaxxyzPartner;
		for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
		{
			ENetFirmwareCollectionEntry eNetFirmwareCollectionEntry = FirmwareCollectionEntries[i];
			// An entry is skipped unless its device and hardware type match and the current major
			// version lies inside its bounds. A bound that does not parse as an integer is
			// ignored. Example: bounds "3" and "5" accept major 4 but skip major 6.
			if (eNetFirmwareCollectionEntry.DeviceType != deviceType || eNetFirmwareCollectionEntry.SymplHardwareType != hardwareType || (int.TryParse(eNetFirmwareCollectionEntry.MinimumMatchingPreviousVersion, out var result) && currentVersion.Major < result) || (int.TryParse(eNetFirmwareCollectionEntry.MaximumMatchingPreviousVersion, out var result2) && currentVersion.Major > result2))
			{
				continue;
			}
			// Only the first matching entry decides the result; later entries are never examined.
			if (VersionNo.TryParse(eNetFirmwareCollectionEntry.Version, out newerVersion) && newerVersion.CompareTo(currentVersion) > 0)
			{
				isCritical = eNetFirmwareCollectionEntry.IsCritical;
				return true;
			}
			if (isPartner)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	internal static Stream OpenFirmwareStream(ENetDeviceType deviceType, SymplHardwareType hardwareType, VersionNo currentVersion)
	{
		for (int i = 0; i < FirmwareCollectionEntries.Count; i++)
		{
			ENetFirmwareCollectionEntry eNetFirmwareCollectionEntry = FirmwareCollectionEntries[i];
			// Uses the same matching rule as IsUpdateAvailable, written in positive form, with no
			// check that the entry's version is newer.
			if ((!int.TryParse(eNetFirmwareCollectionEntry.MinimumMatchingPreviousVersion, out var result) || currentVersion.Major >= result) && (!int.TryParse(eNetFirmwareCollectionEntry.MaximumMatchingPreviousVersion, out var result2) || currentVersion.Major <= result2) && eNetFirmwareCollectionEntry.DeviceType == deviceType && eNetFirmwareCollectionEntry.SymplHardwareType == hardwareType)
			{
				return Assembly.GetExecutingAssembly().GetManifestResourceStream("Torverex.Devices.ENet.Management.Resources." + eNetFirmwareCollectionEntry.FileName);
			}
		}
		// Returns null when no entry matches.
		return null;
	}
}
