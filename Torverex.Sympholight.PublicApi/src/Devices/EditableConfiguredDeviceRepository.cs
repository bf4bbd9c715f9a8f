using System;
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Devices;

namespace Torverex.Sympholight.PublicApi.Devices;

/// <summary>
/// Collection of devices in the current installation part or project that can be modified through the public API.
/// </summary>
[SingletonService(typeof(ConfiguredDeviceRepository), typeof(DistributedRepository))]
public sealed class EditableConfiguredDeviceRepository : ConfiguredDeviceRepository
{
	/// <summary>
	/// The trailing false is passed to the base constructor unchanged. Its meaning is set by
	/// ConfiguredDeviceRepository.
	/// </summary>
	public EditableConfiguredDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories) : base(instanceRepositoryPool, functionRepositories, false)
	{
	}

	/// <summary>
	/// Creates a new device.
	/// </summary>
	/// <param name="type">Type of the device.</param>
	/// <param name="identifier">Identifier of the device.</param>
	/// <returns>The new device.</returns>
	internal ConfiguredDevice CreateDevice(string type, string identifier)
	{
		return CreateObject(type, identifier);
	}

	/// <summary>
	/// Deletes an existing device.
	/// </summary>
	/// <remarks>This device <b>must</b> be taken out of all scenarios.</remarks>
	/// <param name="identifier">Identifier of the device to be deleted.</param>
	internal void DeleteDevice(string identifier)
	{
		DeleteObject(identifier);
	}

	/// <summary>
	/// Deletes all the devices that belong to a certain installation part, if a certain type.
	/// </summary>
	/// <param name="installationPart">Installation part to delete the devices of.</param>
	/// <param name="typeFilter">Types to filter by. If <c>null</c>, no filtering by type is applied.</param>
	internal void DeleteInstallationPartDevices(string installationPart, IEnumerable<string>? typeFilter)
	{
		// Every bulk delete below is enclosed between StartBulkUpdate and EndBulkUpdate.
		StartBulkUpdate();

		// The slash keeps sibling parts apart. For part "Hall" the prefix is "Hall/", so
		// "Hall/lamp1" matches but "Hall2/lamp1" does not.
		string prefix = installationPart + "/";

		if (typeFilter is not null)
		{
			// The filter is copied to a list once, so the caller's sequence is enumerated only one
			// time rather than once per device.
			List<string>? filterAsList = new List<string>(typeFilter);
			foreach (ConfiguredDevice device in Objects)
			{
				// Both the type and the prefix must match. Type matching uses the list's default
				// string equality, and the prefix test is ordinal and case-sensitive. An empty
				// filter deletes nothing.
				if (filterAsList.Contains(device.Type) && device.Identifier.StartsWith(prefix, StringComparison.Ordinal))
				{
					DeleteObject(device.Identifier);
				}
			}
		}
		else
		{
			// With no type filter, every device under the installation part is deleted, whatever
			// its type.
			foreach (ConfiguredDevice device in Objects)
			{
				if (device.Identifier.StartsWith(prefix, StringComparison.Ordinal))
				{
					DeleteObject(device.Identifier);
				}
			}
		}

		EndBulkUpdate();
	}

	/// <summary>
	/// Deletes all the devices, if a certain type.
	/// </summary>
	/// <param name="typeFilter">Types of the devices to delete.</param>
	internal void DeleteDevicesOfTypes(IEnumerable<string> typeFilter)
	{
		StartBulkUpdate();

		// The filter is materialized once. An empty filter deletes nothing, and the match applies
		// across all installation parts.
		List<string> filterAsList = new List<string>(typeFilter);
		foreach (ConfiguredDevice device in Objects)
		{
			if (filterAsList.Contains(device.Type))
			{
				DeleteObject(device.Identifier);
			}
		}

		EndBulkUpdate();
	}

	/// <summary>
	/// Builds the device object for a given type and identifier, tied to this repository.
	/// </summary>
	protected override ConfiguredDevice Construct(string type, string identifier)
	{
		return new ConfiguredDevice(this, type, identifier);
	}
}
