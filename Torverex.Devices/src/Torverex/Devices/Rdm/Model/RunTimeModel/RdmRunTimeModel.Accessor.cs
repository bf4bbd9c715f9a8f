using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	/// <summary>
	/// The public read access (<see cref="IRdmRuntimeModelAccessor"/>) to the running model: the
	/// controllers, ports, root devices and properties it holds, handed out as the abstraction
	/// layer's wrappers.
	/// </summary>
	public sealed partial class RdmRunTimeModel : IRdmRuntimeModelAccessor
	{
		/// <summary>
		/// The RDM accessor the handed-out controller and root device wrappers talk through; set
		/// when the accessor is built.
		/// </summary>
		internal IRdmAccessor RdmAccessor
		{
			get { return rdmAccessor; }
			set { rdmAccessor = value; }
		}

		private IRdmAccessor rdmAccessor;

		/// <summary>
		/// Builds the device's id from the root device's controller, port, manufacturer and device.
		/// Each element becomes a property, with every attribute converted to its text value. An
		/// unknown device gives an empty list, not null.
		/// </summary>
		public IList<IRdmProperty> GetRdmProperties(IRdmRootDevice rootDevice)
		{
			List<IRdmProperty> list = new List<IRdmProperty>();
			RdmTopologyElement topologyElement = this.GetRootDeviceElement(rootDevice);
			if (topologyElement != null)
			{
				foreach (KeyValuePair<string, RdmElement> keyValuePair in topologyElement.ReadOnlyElementsDictionary)
				{
					list.Add(CreateProperty(keyValuePair.Key, keyValuePair.Value));
				}
			}
			return list;
		}

		/// <summary>
		/// The root device's element, found by its controller, port, manufacturer and device; null
		/// for a null or unknown device.
		/// </summary>
		private RdmTopologyElement GetRootDeviceElement(IRdmRootDevice rootDevice)
		{
			if (rootDevice == null)
			{
				return null;
			}
			return this.GetTopologyElement(new RdmModelElementId(rootDevice.ControllerId, RdmModelElementTarget.RootDevice)
			{
				PortId = rootDevice.PortIndex,
				ManufacturerId = rootDevice.ManufacturerId,
				DeviceId = rootDevice.DeviceId
			});
		}

		/// <summary>
		/// The element as a property, with every attribute converted to its text value.
		/// </summary>
		private static AbstractionLayer.RdmProperty CreateProperty(string identifier, RdmElement element)
		{
			List<Torverex.Contracts.Rdm.IRdmAttribute> attributes = new List<Torverex.Contracts.Rdm.IRdmAttribute>();
			foreach (KeyValuePair<string, RdmAttributeBase> keyValuePair in element.AttributesReadOnly)
			{
				attributes.Add(new AbstractionLayer.RdmAttribute(keyValuePair.Key, keyValuePair.Value.GetTextValue()));
			}
			return new AbstractionLayer.RdmProperty(identifier, attributes);
		}

		/// <summary>
		/// Only accepts root device ids, which have subdevice index 0. The cache key includes that
		/// index, so only entries stored under a zero subdevice index are found.
		/// </summary>
		public IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			if (deviceId.SubDeviceIndex != 0)
			{
				throw new ArgumentException("The deviceId must be a valid root device id. Last subdevice index is not zero.");
			}
			foreach (RdmTopologyElement rdmTopologyElement in this.GetTopologyElements(new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, new ushort?(deviceId.SubDeviceIndex))))
			{
				// A fresh RdmRootDevice wrapper is returned on every call. Callers should compare
				// by id, not by reference.
				if (rdmTopologyElement.Id.IsRootDevice())
				{
					return new AbstractionLayer.RdmRootDevice(deviceId, this.rdmAccessor, this);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for an unknown controller. A missing or non-string "LabelId" attribute
		/// gives an empty display name.
		/// </summary>
		public IRdmController GetControllerById(Guid controllerId)
		{
			RdmTopologyElement topologyElement = this.GetTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.Controller));
			if (topologyElement == null)
			{
				return null;
			}
			// The element identifier and the attribute identifier are both "LabelId". The same
			// pair is read in GetControllers.
			string displayName = (topologyElement.GetAttribute("LabelId", "LabelId") as RdmStringAttribute)?.Value ?? string.Empty;
			return new AbstractionLayer.RdmController(displayName, controllerId, this.rdmAccessor, this, this.rdmAccessor.GetPortIndicesForController(controllerId));
		}

		/// <summary>
		/// Get the controller id the <see cref="IRdmDeviceId"/> is associated with
		/// </summary>
		/// <param name="deviceId">The rdm device id</param>
		/// <returns>The controller id</returns>
		/// <exception cref="ArgumentNullException">If the device id is null</exception>
		public Guid GetControllerIdByRdmDeviceId(IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			RdmIdentifier key = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, new ushort?(deviceId.SubDeviceIndex));
			lock (this.model_FixtureTopologyElementsByFixtureUid)
			{
				if (this.model_FixtureTopologyElementsByFixtureUid.TryGetValue(key, out var value))
				{
					RdmModelElementId rdmModelElementId = value.FirstOrDefault();
					return rdmModelElementId.ControllerGuid;
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Get the port index of the <see cref="IRdmDeviceId"/>
		/// </summary>
		/// <param name="deviceId">The <see cref="IRdmDeviceId"/></param>
		/// <returns>The index</returns>
		/// <exception cref="ArgumentNullException">If the <see cref="IRdmDeviceId"/> is null</exception>
		/// <exception cref="ArgumentException">If the <see cref="IRdmDeviceId"/> is not valid</exception>
		public byte GetPortIdByRdmDeviceId(IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			RdmIdentifier key = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, new ushort?(deviceId.SubDeviceIndex));
			lock (this.model_FixtureTopologyElementsByFixtureUid)
			{
				if (this.model_FixtureTopologyElementsByFixtureUid.TryGetValue(key, out var value))
				{
					foreach (RdmModelElementId item in value)
					{
						if (item.PortId.HasValue)
						{
							return item.PortId.Value;
						}
					}
				}
			}
			// Reached both when the identifier is unknown and when none of its ids carries a port.
			throw new ArgumentException("The given deviceId is not connected.");
		}

		/// <summary>
		/// Get a list of all <see cref="IRdmSubDevice"/> indexes of the <see cref="IRdmDeviceId"/>
		/// </summary>
		/// <param name="deviceId">The root <see cref="IRdmDeviceId"/></param>
		/// <returns>The indexes</returns>
		/// <exception cref="ArgumentNullException">If the <see cref="IRdmDeviceId"/> is <see langword="null"/></exception>
		public ushort[] GetSubDeviceIndicesByRdmDeviceId(IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			IList<ushort> list = new List<ushort>();
			RdmIdentifier key = new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, new ushort?(deviceId.SubDeviceIndex));
			lock (this.model_FixtureTopologyElementsByFixtureUid)
			{
				if (this.model_FixtureTopologyElementsByFixtureUid.TryGetValue(key, out var value))
				{
					foreach (RdmModelElementId item in value)
					{
						if (item.IsSubDevice() && item.SubDeviceIndex.HasValue)
						{
							list.Add(item.SubDeviceIndex.Value);
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a list of all controllers
		/// </summary>
		/// <returns>The list of all <see cref="IRdmController"/> objects</returns>
		public IRdmController[] GetControllers()
		{
			IList<IRdmController> list = new List<IRdmController>();
			if (this.model_TopologyElements != null)
			{
				lock (this.model_TopologyElements)
				{
					foreach (KeyValuePair<RdmModelElementId, RdmTopologyElement> keyValuePair in this.model_TopologyElements)
					{
						if (keyValuePair.Key.IsController())
						{
							RdmStringAttribute rdmStringAttribute = keyValuePair.Value?.GetAttribute("LabelId", "LabelId") as RdmStringAttribute;
							list.Add(new AbstractionLayer.RdmController(rdmStringAttribute?.Value ?? string.Empty, keyValuePair.Key.ControllerGuid, this.rdmAccessor, this, this.rdmAccessor.GetPortIndicesForController(keyValuePair.Key.ControllerGuid)));
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a specific <see cref="IRdmPort"/>
		/// </summary>
		/// <param name="controllerId">The controller id of this <see cref="IRdmPort"/></param>
		/// <param name="portId">The port index</param>
		/// <returns>The <see cref="IRdmPort"/></returns>
		public IRdmPort GetPortById(Guid controllerId, byte portId)
		{
			IRdmController controllerById = this.GetControllerById(controllerId);
			// Bounds-checked against the controller's port array. Port ids at or above the port
			// count give null.
			if (controllerById != null && portId < controllerById.Ports.Length)
			{
				return controllerById.Ports.ElementAt(portId);
			}
			return null;
		}

		/// <summary>
		/// Gets a list of all root devices
		/// </summary>
		/// <returns>The list of all <see cref="IRdmRootDevice"/> objects</returns>
		public IRdmRootDevice[] GetRootDevices()
		{
			IList<IRdmRootDevice> list = new List<IRdmRootDevice>();
			lock (this.model_TopologyElements)
			{
				foreach (RdmTopologyElement rdmTopologyElement in this.model_TopologyElements.Values)
				{
					if (rdmTopologyElement.Id.IsRootDevice() && rdmTopologyElement.Id.ManufacturerId.HasValue && rdmTopologyElement.Id.DeviceId.HasValue)
					{
						AbstractionLayer.RdmDeviceId deviceId = new AbstractionLayer.RdmDeviceId
						{
							ManufacturerId = rdmTopologyElement.Id.ManufacturerId.Value,
							DeviceId = rdmTopologyElement.Id.DeviceId.Value
						};
						list.Add(new AbstractionLayer.RdmRootDevice(deviceId, this.rdmAccessor, this));
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a list of all root devices on the given <see cref="IRdmPort"/>
		/// </summary>
		/// <param name="controllerId">The controller id of the port</param>
		/// <param name="portId">The port index</param>
		/// <returns>The list of all <see cref="IRdmRootDevice"/> objects</returns>
		public IRdmRootDevice[] GetRootDevices(Guid controllerId, byte portId)
		{
			IList<IRdmRootDevice> list = new List<IRdmRootDevice>();
			lock (this.model_TopologyElements)
			{
				if (this.model_TopologyElements.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.Port)
				{
					PortId = new byte?(portId)
				}, out var topologyElement))
				{
					foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in topologyElement.ReadOnlyChildrenCollection)
					{
						if (keyValuePair.Key.DeviceId.HasValue && keyValuePair.Key.ManufacturerId.HasValue)
						{
							list.Add(new AbstractionLayer.RdmRootDevice(new AbstractionLayer.RdmDeviceId
							{
								DeviceId = keyValuePair.Key.DeviceId.Value,
								ManufacturerId = keyValuePair.Key.ManufacturerId.Value
							}, this.rdmAccessor, this));
						}
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a list of all root devices on the ports of the given <see cref="IRdmController"/>
		/// </summary>
		/// <param name="controllerId">The controller id</param>
		/// <returns>The list of all <see cref="IRdmRootDevice"/> objects</returns>
		public IRdmRootDevice[] GetRootDevices(Guid controllerId)
		{
			IList<IRdmRootDevice> list = new List<IRdmRootDevice>();
			IRdmController controllerById = this.GetControllerById(controllerId);
			if (controllerById != null)
			{
				IRdmPort[] ports = controllerById.Ports;
				foreach (IRdmPort rdmPort in ports)
				{
					foreach (IRdmRootDevice rootDevice in this.GetRootDevices(controllerId, rdmPort.Index))
					{
						list.Add(rootDevice);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a specific <see cref="IRdmProperty" />
		/// </summary>
		/// <param name="identifier">The identifier</param>
		/// <param name="rootDevice">The root device</param>
		/// <returns>An instance of <see cref="IRdmProperty" /> or null</returns>
		public IRdmProperty GetRdmProperty(string identifier, IRdmRootDevice rootDevice)
		{
			RdmTopologyElement topologyElement = this.GetRootDeviceElement(rootDevice);
			if (topologyElement != null && topologyElement.ReadOnlyElementsDictionary.TryGetValue(identifier, out var value))
			{
				return CreateProperty(identifier, value);
			}
			return null;
		}

		/// <summary>
		/// Gets a specific root device
		/// </summary>
		/// <param name="controllerId">The id of the controller</param>
		/// <param name="portId">The port id of the controller where the root device is plugged</param>
		/// <param name="deviceId">The device id of the root device</param>
		/// <returns>The root device</returns>
		public IRdmRootDevice GetRootDevice(Guid controllerId, byte portId, IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			lock (this.model_TopologyElements)
			{
				if (this.model_TopologyElements.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice)
				{
					PortId = new byte?(portId),
					ManufacturerId = new ushort?(deviceId.ManufacturerId),
					DeviceId = new uint?(deviceId.DeviceId)
				}, out var _))
				{
					return new AbstractionLayer.RdmRootDevice(deviceId, this.rdmAccessor, this);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a specific root device
		/// </summary>
		/// <param name="controllerId">The id of the controller</param>
		/// <param name="deviceId">The device id of the root device</param>
		/// <returns>The root device</returns>
		public IRdmRootDevice GetRootDevice(Guid controllerId, IRdmDeviceId deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}
			lock (this.model_TopologyElements)
			{
				if (this.model_TopologyElements.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.Controller), out var topologyElement))
				{
					foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in topologyElement.ReadOnlyChildrenCollection)
					{
						if (keyValuePair.Key.IsPort() && keyValuePair.Value.ReadOnlyChildrenCollection.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice)
						{
							PortId = keyValuePair.Key.PortId,
							ManufacturerId = new ushort?(deviceId.ManufacturerId),
							DeviceId = new uint?(deviceId.DeviceId)
						}, out var _))
						{
							return new AbstractionLayer.RdmRootDevice(deviceId, this.rdmAccessor, this);
						}
					}
				}
			}
			return null;
		}

	}
}
