/*
 * Keeps the set of ArtNet devices and turns each creation, deletion or reload into one
 * DeviceListChanged event, so listeners learn only that the list changed and must read it again.
 * Devices are built from their identifier, which must parse as an unsigned integer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torverex.DistributedData;
using Torverex.Model.Dmx.ArtNet;

namespace Torverex.Sympholight.EDmx
{
	public sealed class ArtNetDeviceRepositorySympholight : ArtNetDeviceRepository<ArtNetDeviceSympholight>
	{
		public ArtNetDeviceRepositorySympholight( InstanceRepositoryPool instanceRepositoryPool
		                                        , IEnumerable<FunctionRepository> functionRepositories)
			: base(instanceRepositoryPool, functionRepositories, false)
		{
		}


		public event EventHandler DeviceListChanged;


		/// <summary>
		/// Parses the identifier with invariant culture as the uint unicast address: "3232235777"
		/// yields a device, while "abc" or "-1" return null.
		/// </summary>
		protected override ArtNetDeviceSympholight Construct(string type, string identifier)
		{
			if (uint.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var unicastIp))
				return new ArtNetDeviceSympholight(this, type, identifier, unicastIp);
			return null;
		}

		protected override void OnObjectCreated(ArtNetDeviceSympholight newObject)
		{
			DeviceListChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnObjectDeleted(ArtNetDeviceSympholight oldObject)
		{
			DeviceListChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnReload()
		{
			DeviceListChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
