/*
 * Keeps a live, thread-shared tree of RDM topology elements: connection points, ports, root
 * devices and sub-devices. Its primary map is keyed by element id, and two secondary indexes sit
 * beside it: one from device identifier to element ids, one from controller port to the root
 * devices' unique ids. AddTopologyElement and RemoveTopologyElement keep the map, both indexes and
 * the parent/child links in step, then raise typed and Notify* events. Query methods look elements
 * up and wrap them in RdmController, RdmRootDevice or RdmProperty objects carrying the accessor
 * and this model. SetDependencies must run once before any query that touches the accessor.
 */
using Torverex.Base.Collections;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Internal.Rdm.RdmDevices;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Rdm.RunTime
{
    /// <summary>
    /// Serves both the public accessor contract and the internal runtime-model contract from one
    /// store. Disposing it disposes every stored element.
    /// </summary>
    internal sealed class RdmRunTimeModel : Torverex.Contracts.Rdm.IRdmRuntimeModelAccessor, Torverex.Devices.Rdm.Model.RunTimeModel.IRdmRunTimeModel, IDisposable
    {
        /// <summary>
        /// Set once by SetDependencies and handed to every RdmController and RdmRootDevice built
        /// here. Controller queries call it directly, so they throw NullReferenceException until it
        /// is set.
        /// </summary>
        private Torverex.Contracts.Rdm.IRdmAccessor accessor;
        /// <summary>
        /// Makes Dispose run Reset only on the first call.
        /// </summary>
        private bool disposed;

        private Torverex.Devices.Rdm.Model.RdmModelManager modelManager;

        #region Fields
        /// <summary>
        /// Maps a device identifier (from ToFixtureIdentifier) to every element id carrying it. The
        /// same identifier can appear on more than one port or controller. An entry is dropped as
        /// soon as its set becomes empty.
        /// </summary>
        private readonly ConcurrentDictionary<Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier, ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId>> topologyElementIdsByIdentifier = new ConcurrentDictionary<Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier, ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId>>();
        /// <summary>
        /// Maps a (controller, port) key to the unique ids of the root devices on that port. Only
        /// root-device ids with a PortId are added here.
        /// </summary>
        private readonly ConcurrentDictionary<RdmPortKey, ConcurrentHashSet<RdmUniqueId>> uniqueIdsByPort = new ConcurrentDictionary<RdmPortKey, ConcurrentHashSet<RdmUniqueId>>();

        /// <summary>
        /// Primary store for all topology elements; every lookup and each index update starts from
        /// its keys. Keys are element ids, and equal ids refer to the same element.
        /// </summary>
        private readonly ConcurrentDictionary<IRdmTopologyElementId, Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement> topologyElementsById = new ConcurrentDictionary<Torverex.Contracts.Internal.Rdm.IRdmTopologyElementId, Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement>();
        #endregion Fields

        #region Events
        public event EventHandler<IRdmTopologyElement> NotifyRdmTopologyElementAdded;

        public event EventHandler<Torverex.Contracts.Internal.Rdm.IRdmTopologyElement> NotifyRdmTopologyElementRemoved;

        public event EventHandler<Torverex.Contracts.Internal.Rdm.IRdmElement> NotifyRdmElementChanged;

        public event EventHandler<Torverex.Contracts.Internal.Rdm.IRdmAttribute> NotifyRdmAttributeChanged;

        public event EventHandler<Torverex.Contracts.Internal.Rdm.IRdmTopologyElementId> NotifyRdmDeviceLost;

        public event EventHandler<Torverex.Contracts.Internal.Rdm.IRdmTopologyElementId> NotifyRdmDeviceRecovered;

        public event EventHandler<RdmModelTopologyElementChangedEventArgs> TopologyElementChanged;

        public event EventHandler<RdmModelElementChangedEventArgs> RdmElementChanged;

        public event EventHandler<RdmModelAttributeChangedEventArgs> RdmAttributeChanged;

        public event EventHandler<RdmSchedulerPriorityChangedEventArgs> PriorityChanged;

        #region Raise-Event Methods
        /// <summary>
        /// This is the only raise method exposed publicly. The others are internal or private and
        /// are called by the element classes or by this model itself.
        /// </summary>
        public void RaiseRdmDeviceLost(IRdmTopologyElementId id) => NotifyRdmDeviceLost?.Invoke(this, id);
        #endregion Raise-Event Methods

        #endregion Events

        #region Constructors
        /// <summary>
        /// Nothing is wired here; the model manager and accessor arrive later through
        /// SetDependencies.
        /// </summary>
        public RdmRunTimeModel()
        {
        }
        #endregion Constructors

        #region Methods

        #region Public Methods
        /// <summary>
        /// Returns null instead of throwing when the id is unknown, so callers such as
        /// AttachToParent can probe for a parent that may not exist yet.
        /// </summary>
        public Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement GetTopologyElement(IRdmTopologyElementId topologyElementId)
        {
            if (topologyElementsById.TryGetValue(topologyElementId, out Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement rdmTopologyElement))
            {
                return rdmTopologyElement;
            }
            return null;
        }

        /// <summary>
        /// Resolves in two steps: the topology element from the id's TopologyElementId, then the
        /// element inside it by ElementIdentifier. The result is null if the topology element is
        /// missing.
        /// </summary>
        public IRdmElement GetElement(IRdmElementId elementId)
        {
            if (topologyElementsById.TryGetValue(elementId.TopologyElementId, out RdmTopologyElement topologyElement))
            {
                return topologyElement.GetElement(elementId.ElementIdentifier);
            }
            return null;
        }

        /// <summary>
        /// Three-step lookup: topology element, then element, then attribute. A missing element
        /// yields null through the conditional access rather than an exception.
        /// </summary>
        public Torverex.Contracts.Internal.Rdm.IRdmAttribute GetAttribute(IRdmAttributeId attributeId)
        {
            if (topologyElementsById.TryGetValue(attributeId.TopologyElementId, out RdmTopologyElement topologyElement))
            {
                return topologyElement.GetElement(attributeId.ElementIdentifier)?.GetAttribute(attributeId.AttributeIdentifier);
            }
            return null;
        }

        /// <summary>
        /// Ids with no stored element are skipped silently, so the result can be shorter than the
        /// input.
        /// </summary>
        public ICollection<RdmTopologyElement> GetTopologyElements(IEnumerable<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids)
        {
            List<RdmTopologyElement> topologyElements = new List<RdmTopologyElement>();
            foreach (Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId id in ids)
            {
                RdmTopologyElement topologyElement = GetTopologyElement(id);
                if (topologyElement != null)
                {
                    topologyElements.Add(topologyElement);
                }
            }
            return topologyElements;
        }
        /// <summary>
        /// Gives an empty list, not null, when the identifier is not indexed.
        /// </summary>
        public ICollection<RdmTopologyElement> GetTopologyElements(RdmIdentifier id)
        {
            List<RdmTopologyElement> topologyElements = new List<RdmTopologyElement>();
            if (topologyElementIdsByIdentifier.TryGetValue(id, out ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids))
            {
                topologyElements.AddRange(GetTopologyElements(ids));
            }
            return topologyElements;
        }

        public bool ContainsTopologyElement(IRdmTopologyElementId id)
        {
            return topologyElementsById.ContainsKey(id);
        }

        /// <summary>
        /// True only while at least one element is indexed under this identifier, because
        /// RemoveFromIdentifierIndex drops the entry once its set is empty.
        /// </summary>
        public bool ContainsTopologyElement(RdmIdentifier id)
        {
            return topologyElementIdsByIdentifier.ContainsKey(id);
        }

        /// <summary>
        /// Returns false for null or for an id that is already stored. The element is stored and
        /// indexed before it is attached and announced, so event handlers find it fully linked.
        /// Attaching only finds a parent that already exists; a parent added later does not pick up
        /// children that arrived earlier, so parents must be added first.
        /// </summary>
        public bool AddTopologyElement(RdmTopologyElement element)
        {
            if (element != null)
            {
                Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId id = element.Id;
                if (!ContainsTopologyElement(id))
                {
                    topologyElementsById[id] = element;
                    AddToIdentifierIndex(id);
                    AddToPortIndex(id);
                    AttachToParent(element);
                    RaiseTopologyElementAdded(element);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// DetachFromParent looks the child up by its id, so it must run before the element leaves
        /// the map; otherwise the parent would keep its child link. Index cleanup runs even when
        /// the id is not stored, which also clears index entries left for ids no longer in the map.
        /// </summary>
        public void RemoveTopologyElement(RdmModelElementId elementId)
        {
            if (ContainsTopologyElement(elementId))
            {
                RdmTopologyElement topologyElement = GetTopologyElement(elementId);
                if (topologyElement != null)
                {
                    // Each element matched by elementId.IsDescendantFrom is taken out of the map
                    // and both indexes. These elements are not disposed, detached or announced
                    // through removal events.
                    RemoveDescendants(elementId);

                    DetachFromParent(elementId);
                    topologyElementsById.TryRemove(elementId, out _);
                    RaiseTopologyElementRemoved(topologyElement);
                    // Disposal comes after the removal events, so handlers still receive an
                    // element that has not been disposed.
                    topologyElement.Dispose();
                }
            }
            RemoveFromIdentifierIndex(elementId);
            RemoveFromPortIndex(elementId);
        }

        /// <summary>
        /// Disposes every stored element, then empties the primary map and the identifier index.
        /// </summary>
        public void Reset()
        {
            foreach (RdmTopologyElement topologyElement in topologyElementsById.Values)
            {
                topologyElement.Dispose();
            }
            topologyElementsById.Clear();
            topologyElementIdsByIdentifier.Clear();
        }

        #endregion Public Methods
        #region IRdmRunTimeModel Methods
        /// <summary>
        /// Collects the ids first, then removes them. When an id has already gone as a descendant
        /// of an earlier one, RemoveTopologyElement finds it missing and only does its index
        /// cleanup. The element passed in is kept, even though IsTreeElement matches it.
        /// </summary>
        public void ClearForTopologyElement(RdmTopologyElement topologyElement)
        {
            List<RdmModelElementId> idsToClear = new List<RdmModelElementId>();
            foreach (RdmTopologyElement currentTopologyElement in topologyElementsById.Values)
            {
                if (currentTopologyElement.IsTreeElement(topologyElement.Id))
                {
                    if (!currentTopologyElement.Id.Equals(topologyElement.Id))
                    {
                        idsToClear.Add(currentTopologyElement.Id);
                    }
                }
            }
            foreach(RdmModelElementId id in idsToClear)
            {
                RemoveTopologyElement(id);
            }
        }

        /// <summary>
        /// Returns the index's own set rather than a copy, so later adds and removals show through
        /// it. The result is null, not empty, for an unknown identifier.
        /// </summary>
        public ICollection<RdmModelElementId> FindElementIds(RdmIdentifier uid)
        {
            if (topologyElementIdsByIdentifier.TryGetValue(uid, out ConcurrentHashSet<RdmModelElementId> ids))
            {
                return ids;
            }
            return null;
        }

        public ICollection<RdmTopologyElement> FindTopologyElements(RdmIdentifier uid)
        {
            List<RdmTopologyElement> result = new List<RdmTopologyElement>();
            ICollection<RdmModelElementId> ids = FindElementIds(uid);
            if (ids != null)
            {
                result.AddRange(GetTopologyElements(ids));
            }
            return result;
        }

        /// <summary>
        /// Builds the root-device id from the device's controller, port index, manufacturer and
        /// device id, then turns each element of that device into an RdmProperty. Each attribute
        /// becomes a plain-text attribute through GetTextValue. An unknown or null device gives an
        /// empty list.
        /// </summary>
        public IList<IRdmProperty> GetRdmProperties(IRdmRootDevice rootDevice)
        {
            List<IRdmProperty> result = new List<IRdmProperty>();
            if (rootDevice is null)
            {
                return result;
            }
            RdmModelElementId rdmModelElementId = new RdmModelElementId(
                rootDevice.ControllerId,
                RdmModelElementTarget.RootDevice)
            {
                PortId = rootDevice.PortIndex,
                ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId
            };

            RdmTopologyElement rdmDevice = GetTopologyElement(rdmModelElementId);
            if (rdmDevice != null)
            {
                foreach (var p in rdmDevice.ReadOnlyElementsDictionary)
                {
                    List<Torverex.Contracts.Rdm.IRdmAttribute> attributes = new List<Torverex.Contracts.Rdm.IRdmAttribute>();
                    foreach (var attribute in p.Value.AttributesReadOnly)
                    {
                        attributes.Add(new RdmAttribute(attribute.Key, attribute.Value.GetTextValue()));
                    }
                    result.Add(new RdmProperty(p.Key, attributes));
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts only ids whose SubDeviceIndex is 0. The identifier index may map the device to
        /// several elements; a new RdmRootDevice wrapping the caller's id is returned as soon as
        /// any of them is a root device, and null if none is.
        /// </summary>
        public IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            if (deviceId.SubDeviceIndex != 0)
            {
                throw new ArgumentException("Provided device id is not a valid root device id");
            }

            Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier rdmUniqueId = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier(
                deviceId.ManufacturerId,
                deviceId.DeviceId,
                deviceId.SubDeviceIndex);
            ICollection<RdmTopologyElement> result = GetTopologyElements(rdmUniqueId);
            foreach (RdmTopologyElement t in result)
            {
                if (t.Id.IsRootDevice())
                {                    
                    return new RdmRootDevice(deviceId, accessor, this);
                }
            }

            return null;
        }
        /// <summary>
        /// The controller is stored as its ConnectionPoint element. Its name comes from the
        /// friendly-name attribute, looked up with the same constant as element and attribute key,
        /// and falls back to an empty string when that attribute is missing or not a string. Port
        /// indices come from the accessor, not from the stored tree.
        /// </summary>
        public IRdmController GetControllerById(Guid controllerId)
        {
            RdmTopologyElement controller = GetTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.ConnectionPoint));
            if (controller == null)
            {
                return null;
            }
            return new RdmController(
                (controller.GetAttribute(RdmConstantStrings.KnownAttributeStrings.RdmFriendlyName, RdmConstantStrings.KnownAttributeStrings.RdmFriendlyName) as RdmStringAttribute)?.Value ?? string.Empty,
                controllerId,
                accessor,
                this,
                accessor.GetPortIndicesForController(controllerId));
        }
        /// <summary>
        /// Gives the controller of whichever indexed id the set yields first. If a device
        /// identifier is indexed under several controllers, the result depends on that enumeration.
        /// Guid.Empty means the identifier is not indexed.
        /// </summary>
        public Guid GetControllerIdByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier uid = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier(
                deviceId.ManufacturerId,
                deviceId.DeviceId,
                deviceId.SubDeviceIndex);

            if (topologyElementIdsByIdentifier.TryGetValue(uid, out ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids))
            {
                return ids.FirstOrDefault().ControllerGuid;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns the port of the first indexed id that has one. Unlike the controller lookup, an
        /// unknown identifier, or one with no port on any id, throws ArgumentException instead of
        /// returning a default.
        /// </summary>
        public byte GetPortIdByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier uid = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier(
                deviceId.ManufacturerId,
                deviceId.DeviceId,
                deviceId.SubDeviceIndex);

            if (topologyElementIdsByIdentifier.TryGetValue(uid, out ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids))
            {
                foreach (RdmModelElementId id in ids)
                {
                    if (id.PortId.HasValue)
                    {
                        return id.PortId.Value;
                    }
                }
            }

            throw new ArgumentException("Provided device id is unknown");
        }

        /// <summary>
        /// The lookup key includes the caller's SubDeviceIndex, so only element ids indexed under
        /// that exact manufacturer, device and sub-device triple are examined. Of those, only
        /// sub-device ids with an index are returned; otherwise the array is empty.
        /// </summary>
        public ushort[] GetSubDeviceIndicesByRdmDeviceId(IRdmDeviceId deviceId)
        {
            if (deviceId is null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            IList<ushort> result = new List<ushort>();

            Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier uid = new Torverex.Devices.Contracts.Internal.Interfaces.Rdm.RdmIdentifier(
                deviceId.ManufacturerId,
                deviceId.DeviceId,
                deviceId.SubDeviceIndex);

            if (topologyElementIdsByIdentifier.TryGetValue(uid, out ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids))
            {
                foreach (RdmModelElementId id in ids)
                {
                    if (id.IsSubDevice())
                    {
                        if (id.SubDeviceIndex.HasValue)
                        {
                            result.Add(id.SubDeviceIndex.Value);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Scans the whole primary map and builds a fresh RdmController for each key that is a
        /// controller. Name and port indices are taken the same way as in GetControllerById.
        /// </summary>
        public IRdmController[] GetControllers()
        {
            IList<IRdmController> controllers = new List<IRdmController>();

            foreach (KeyValuePair<IRdmTopologyElementId, Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement> element in topologyElementsById)
            {
                if (element.Key.IsController())
                {
                    RdmStringAttribute attribute = (element.Value?.GetAttribute(RdmConstantStrings.KnownAttributeStrings.RdmFriendlyName, RdmConstantStrings.KnownAttributeStrings.RdmFriendlyName) as RdmStringAttribute);

                    controllers.Add(new RdmController(
                        attribute?.Value ?? string.Empty,
                        element.Key.ControllerGuid,
                        accessor,
                        this,
                        accessor.GetPortIndicesForController(element.Key.ControllerGuid)));
                }
            }

            return controllers.ToArray();
        }

        /// <summary>
        /// portId is used as a position in the Ports array, not matched against each port's Index.
        /// For example, portId 1 returns the second port, and portId 3 with three ports returns
        /// null.
        /// </summary>
        public IRdmPort GetPortById(Guid controllerId, byte portId)
        {
            IRdmController controller = GetControllerById(controllerId);

            if (controller != null && portId < controller.Ports.Length)
            {
                return controller.Ports.ElementAt(portId);
            }
            return null;
        }

        /// <summary>
        /// One entry per stored root-device element with both ids set, so a device stored on two
        /// ports appears twice. The RdmDeviceId leaves SubDeviceIndex at its default.
        /// </summary>
        public IRdmRootDevice[] GetRootDevices()
        {
            IList<IRdmRootDevice> result = new List<IRdmRootDevice>();

            foreach (Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement element in topologyElementsById.Values)
            {
                if (element.Id.IsRootDevice())
                {
                    if (element.Id.ManufacturerId.HasValue)
                    {
                        if (element.Id.DeviceId.HasValue)
                        {
                            RdmDeviceId rdmDeviceId = new RdmDeviceId()
                            {
                                ManufacturerId = element.Id.ManufacturerId.Value,
                                DeviceId = element.Id.DeviceId.Value,
                            };

                            result.Add(new RdmRootDevice(rdmDeviceId, accessor, this));
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads only the direct children of the port element. A child is included when both its
        /// DeviceId and ManufacturerId are set; its target kind is not checked. An unknown port
        /// gives an empty array.
        /// </summary>
        public IRdmRootDevice[] GetRootDevices(Guid controllerId, byte portId)
        {
            IList<IRdmRootDevice> result = new List<IRdmRootDevice>();

            Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId portElementId = new Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId(controllerId, RdmModelElementTarget.Port)
            {
                PortId = portId
            };

            if (topologyElementsById.TryGetValue(portElementId, out Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement portTopologyElement))
            {
                foreach (var child in portTopologyElement.ReadOnlyChildrenCollection)
                {
                    if (child.Key.DeviceId.HasValue)
                    {
                        if (child.Key.ManufacturerId.HasValue)
                        {
                            result.Add(new RdmRootDevice(new RdmDeviceId()
                            {
                                DeviceId = child.Key.DeviceId.Value,
                                ManufacturerId = child.Key.ManufacturerId.Value,
                            }, accessor, this));
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// For each port reported by the controller, the whole primary map is scanned for
        /// root-device keys that IsDescendantFrom accepts for that port id. The cost is therefore
        /// the number of ports times the number of stored elements.
        /// </summary>
        public IRdmRootDevice[] GetRootDevices(Guid controllerId)
        {
            IList<IRdmRootDevice> result = new List<IRdmRootDevice>();

            IRdmController controller = GetControllerById(controllerId);
            if (controller != null)
            {
                foreach (IRdmPort port in controller.Ports)
                {
                    Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId rdmModelElementId = new Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId(controllerId, RdmModelElementTarget.Port)
                    {
                        PortId = port.Index
                    };
                    foreach (KeyValuePair<IRdmTopologyElementId, Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement> elementId in topologyElementsById)
                    {
                        if (rdmModelElementId.IsDescendantFrom(elementId.Key))
                        {
                            if (elementId.Key.DeviceId.HasValue)
                            {
                                if (elementId.Key.ManufacturerId.HasValue && elementId.Key.IsRootDevice())
                                {
                                    result.Add(new RdmRootDevice(new RdmDeviceId()
                                    {
                                        ManufacturerId = elementId.Key.ManufacturerId.Value,
                                        DeviceId = elementId.Key.DeviceId.Value,
                                    }, accessor, this));
                                }
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Uses the same root-device id construction as GetRdmProperties but converts only the
        /// element named by identifier. The result is null when the device or that element is
        /// missing.
        /// </summary>
        public IRdmProperty GetRdmProperty(string identifier, IRdmRootDevice rootDevice)
        {
            if (rootDevice == null)
            {
                return null;
            }
            RdmModelElementId rdmModelElementId = new RdmModelElementId(
                rootDevice.ControllerId,
                RdmModelElementTarget.RootDevice)
            {
                PortId = rootDevice.PortIndex,
                ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId,
            };

            RdmTopologyElement rdmDevice = GetTopologyElement(rdmModelElementId);
            RdmProperty result = null;
            if (rdmDevice != null && rdmDevice.ReadOnlyElementsDictionary.TryGetValue(identifier, out RdmElement element))
            {
                List<Torverex.Contracts.Rdm.IRdmAttribute> attributes = new List<Torverex.Contracts.Rdm.IRdmAttribute>();
                foreach (var attribute in element.AttributesReadOnly)
                {
                    attributes.Add(new RdmAttribute(attribute.Key, attribute.Value.GetTextValue()));
                }
                result = new RdmProperty(identifier, attributes);
            }

            return result;
        }

        /// <summary>
        /// Only checks that the exact root-device element exists on that controller and port. The
        /// result wraps the caller's deviceId and carries no data from the stored element.
        /// </summary>
        public IRdmRootDevice GetRootDevice(Guid controllerId, byte portId, IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            RdmModelElementId rdmModelElementId = new RdmModelElementId(
                controllerId,
                RdmModelElementTarget.RootDevice)
            {
                PortId = portId,
                ManufacturerId = deviceId.ManufacturerId,
                DeviceId = deviceId.DeviceId,
            };

            if (!topologyElementsById.TryGetValue(rdmModelElementId, out RdmTopologyElement rdmDevice))
            {
                return null;
            }
            return new RdmRootDevice(deviceId, accessor, this);
        }

        /// <summary>
        /// Walks the connection point's port children and checks each port's own child map for the
        /// root-device id built with that port's PortId. The first port holding the device wins;
        /// null means no port had it or the controller is unknown.
        /// </summary>
        public IRdmRootDevice GetRootDevice(Guid controllerId, IRdmDeviceId deviceId)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            RdmModelElementId rdmModelElementId = new RdmModelElementId(
                controllerId,
                RdmModelElementTarget.ConnectionPoint);

            if (topologyElementsById.TryGetValue(rdmModelElementId, out RdmTopologyElement rdmConnectionPoint))
            {
                foreach (var ports in rdmConnectionPoint.ReadOnlyChildrenCollection)
                {
                    if (ports.Key.IsPort())
                    {
                        RdmModelElementId rdmModelElementDeviceId = new RdmModelElementId(
                            controllerId,
                            RdmModelElementTarget.RootDevice)
                        {
                            PortId = ports.Key.PortId,
                            ManufacturerId = deviceId.ManufacturerId,
                            DeviceId = deviceId.DeviceId,
                        };

                        if (ports.Value.ReadOnlyChildrenCollection.TryGetValue(rdmModelElementDeviceId, out RdmTopologyElement rdmDevice))
                        {
                            return new RdmRootDevice(deviceId, accessor, this);
                        }
                    }
                }
            }
            return null;
        }
        #endregion IRdmRunTimeModel Methods

        #region IRdmRuntimeModelAccessor Methods        
        /// <summary>
        /// Each dependency can be set only while it is still null. A second call throws
        /// InvalidOperationException at the model-manager check, before the accessor is examined. A
        /// first call that passed null does not block a later call from setting the value.
        /// </summary>
        public void SetDependencies(Torverex.Devices.Rdm.Model.RdmModelManager rdmModelManager, Torverex.Contracts.Rdm.IRdmAccessor rdmAccessor)
        {
            if (ModelManager == null)
            {
                ModelManager = rdmModelManager;
            }
            else
            {
                throw new InvalidOperationException("ModelManager may only be set once!");
            }
            if (accessor == null)
            {
                accessor = rdmAccessor;
            }
            else
            {
                throw new InvalidOperationException("RdmAccessor may only be set once!");
            }
        }
        #endregion IRdmRuntimeModelAccessor Methods

        #region Private Methods
        #region Raise-Event Methods
        /// <summary>
        /// Every change is reported twice: first through RdmElementChanged with the event type,
        /// then through NotifyRdmElementChanged with the bare element. Added and removed
        /// notifications reuse this method with a different event type.
        /// </summary>
        internal void RaiseElementChanged(Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement element, Torverex.Devices.Rdm.Model.RdmModelEventType eventType = Torverex.Devices.Rdm.Model.RdmModelEventType.Changed)
        {
            this.RdmElementChanged?.Invoke(this, new RdmModelElementChangedEventArgs(element, eventType));
            this.NotifyRdmElementChanged?.Invoke(this, element);
        }

        internal void RaiseElementAdded(Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement element) => this.RaiseElementChanged(element, RdmModelEventType.Added);

        internal void RaiseElementRemoved(Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement element) => this.RaiseElementChanged(element, RdmModelEventType.Removed);

        /// <summary>
        /// The generic overload keeps the old and new values in typed event args; the non-generic
        /// ones report only the attribute, the event type and flag.
        /// </summary>
        internal void RaiseAttributeChanged<T>(RdmAttribute<T> attribute, T oldValue, T newValue, bool flag = false) => this.RaiseAttributeEvent<T>(attribute, RdmModelEventType.Changed, oldValue, newValue, flag);

        internal void RaiseAttributeChanged(RdmAttributeBase attribute, bool flag = false) => this.RaiseAttributeEvent(attribute, RdmModelEventType.Changed, flag);

        internal void RaiseAttributeConfirmed(RdmAttributeBase attribute, bool flag = false) => this.RaiseAttributeEvent(attribute, RdmModelEventType.Confirmed, flag);

        internal void RaiseAttributeAdded(RdmAttributeBase attribute) => this.RaiseAttributeEvent(attribute, RdmModelEventType.Added);

        internal void RaiseAttributeRemoved(RdmAttributeBase attribute) => this.RaiseAttributeEvent(attribute, RdmModelEventType.Removed);

        internal void RaisePriorityChanged(RdmSchedulerPriorityChangedEventArgs args) => this.PriorityChanged?.Invoke(this, args);

        internal void RaiseRdmDeviceRecovered(IRdmTopologyElementId id) => this.NotifyRdmDeviceRecovered?.Invoke(this, id);

        private void RaiseTopologyElementChanged(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement element, RdmModelEventType eventType)
        {
            this.TopologyElementChanged?.Invoke(this, new RdmModelTopologyElementChangedEventArgs(element, eventType));
        }
        /// <summary>
        /// Same two-step pattern as for elements: detailed args to RdmAttributeChanged, then the
        /// bare attribute to NotifyRdmAttributeChanged.
        /// </summary>
        private void RaiseAttributeEvent(RdmAttributeBase attribute, RdmModelEventType eventType, bool flag = false)
        {
            this.RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs(attribute, eventType, flag));
            this.NotifyRdmAttributeChanged?.Invoke(this, attribute);
        }
        private void RaiseAttributeEvent<T>(RdmAttribute<T> attribute, RdmModelEventType eventType, T oldValue, T newValue, bool flag = false)
        {
            this.RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs<T>(attribute, eventType, oldValue, newValue, flag));
            this.NotifyRdmAttributeChanged?.Invoke(this, attribute);
        }
        /// <summary>
        /// The typed TopologyElementChanged fires before NotifyRdmTopologyElementAdded; removal
        /// below keeps the same order.
        /// </summary>
        private void RaiseTopologyElementAdded(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement element)
        {
            this.RaiseTopologyElementChanged(element, RdmModelEventType.Added);
            this.NotifyRdmTopologyElementAdded?.Invoke(this, element);
        }
        private void RaiseTopologyElementRemoved(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement element)
        {
            this.RaiseTopologyElementChanged(element, RdmModelEventType.Removed);
            this.NotifyRdmTopologyElementRemoved?.Invoke(this, element);
        }

        /// <summary>
        /// Ids that yield no fixture identifier were never indexed, so nothing is done for them.
        /// The identifier entry is dropped once its set becomes empty, which keeps
        /// ContainsTopologyElement(RdmIdentifier) accurate.
        /// </summary>
        private void RemoveFromIdentifierIndex(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            RdmIdentifier? rdmFixtureIdentifier = elementId.ToFixtureIdentifier();
            if (rdmFixtureIdentifier.HasValue)
            {
                if (topologyElementIdsByIdentifier.TryGetValue(rdmFixtureIdentifier.Value, out ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> ids))
                {
                    ids.TryRemove(elementId);
                    if (ids.Count == 0)
                    {
                        topologyElementIdsByIdentifier.TryRemove(rdmFixtureIdentifier.Value, out _);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the set for an identifier on first use. Adding an id that is already in the set
        /// leaves it unchanged.
        /// </summary>
        private void AddToIdentifierIndex(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            RdmIdentifier? rdmFixtureIdentifier = elementId.ToFixtureIdentifier();
            if (rdmFixtureIdentifier.HasValue)
            {
                if (!topologyElementIdsByIdentifier.ContainsKey(rdmFixtureIdentifier.Value))
                {
                    topologyElementIdsByIdentifier[rdmFixtureIdentifier.Value] = new ConcurrentHashSet<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId>();
                }
                topologyElementIdsByIdentifier[rdmFixtureIdentifier.Value].Add(elementId);
            }
        }

        /// <summary>
        /// The port's set is created even when ToUniqueId yields nothing, so a port key can exist
        /// with an empty set until a later removal clears it.
        /// </summary>
        private void AddToPortIndex(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            if (elementId.IsRootDevice())
            {
                if (elementId.PortId.HasValue)
                {
                    RdmPortKey rdmV1ToUniqueIdResolverDictionaryKey = new RdmPortKey(elementId.ControllerGuid, elementId.PortId.Value);
                    if (!uniqueIdsByPort.ContainsKey(rdmV1ToUniqueIdResolverDictionaryKey))
                    {
                        uniqueIdsByPort[rdmV1ToUniqueIdResolverDictionaryKey] = new ConcurrentHashSet<RdmUniqueId>();
                    }
                    RdmUniqueId? rdmUniqueId = elementId.ToUniqueId();
                    if (rdmUniqueId.HasValue)
                    {
                        uniqueIdsByPort[rdmV1ToUniqueIdResolverDictionaryKey].Add(rdmUniqueId.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The port key is removed whenever its set is empty after the removal attempt, including a
        /// set that was already empty.
        /// </summary>
        private void RemoveFromPortIndex(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            if (elementId.IsRootDevice())
            {
                if (elementId.PortId.HasValue)
                {
                    RdmPortKey rdmV1ToUniqueIdResolverDictionaryKey = new RdmPortKey(elementId.ControllerGuid, elementId.PortId.Value);
                    if (uniqueIdsByPort.TryGetValue(rdmV1ToUniqueIdResolverDictionaryKey, out ConcurrentHashSet<RdmUniqueId> value))
                    {
                        RdmUniqueId? rdmUniqueId = elementId.ToUniqueId();
                        if (rdmUniqueId.HasValue)
                        {
                            value.TryRemove(rdmUniqueId.Value);
                        }
                        if (value.Count == 0)
                        {
                            uniqueIdsByPort.TryRemove(rdmV1ToUniqueIdResolverDictionaryKey, out _);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are collected before removal, so the map is not changed while it is being
        /// walked. Each matched id is also removed from both indexes.
        /// </summary>
        private void RemoveDescendants(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            List<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId> elementsToDelete = new List<Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId>();

            foreach (Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement item in topologyElementsById.Values)
            {
                if (elementId.IsDescendantFrom(item.Id))
                {
                    elementsToDelete.Add(item.Id);
                }
            }
            foreach (Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId element in elementsToDelete)
            {
                topologyElementsById.TryRemove(element, out Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement);
                RemoveFromIdentifierIndex(element);
                RemoveFromPortIndex(element);
            }
        }

        /// <summary>
        /// Builds the parent id by clearing the current level's fields and stepping the target one
        /// level up. For example, a RootDevice id (controller G, port 2, manufacturer M, device D)
        /// becomes the Port id (G, port 2). Connection points have no parent and return early. A
        /// missing parent or child leaves the tree as it is.
        /// </summary>
        private void DetachFromParent(Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId elementId)
        {
            Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId id = elementId;
            switch (elementId.TargetModelElement)
            {
                case RdmModelElementTarget.ConnectionPoint:
                    return;
                case RdmModelElementTarget.Port:
                    id.PortId = null;
                    id.TargetModelElement = RdmModelElementTarget.ConnectionPoint;
                    break;
                case RdmModelElementTarget.RootDevice:
                    id.DeviceId = null;
                    id.ManufacturerId = null;
                    id.TargetModelElement = RdmModelElementTarget.Port;
                    break;
                case RdmModelElementTarget.SubDevice:
                    id.SubDeviceIndex = null;
                    id.TargetModelElement = RdmModelElementTarget.RootDevice;
                    break;
            }
            RdmTopologyElement parent = GetTopologyElement(id);
            RdmTopologyElement child = GetTopologyElement(elementId);
            if (parent != null && child != null)
            {
                parent.RemoveChild(child);
            }
        }

        /// <summary>
        /// Uses the same parent-id derivation as DetachFromParent. If the parent is not stored yet,
        /// the element stays unlinked.
        /// </summary>
        private void AttachToParent(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement element)
        {
            if (element != null)
            {
                Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId id = element.Id;
                switch (element.Id.TargetModelElement)
                {
                    case RdmModelElementTarget.ConnectionPoint:
                        return;
                    case RdmModelElementTarget.Port:
                        id.PortId = null;
                        id.TargetModelElement = RdmModelElementTarget.ConnectionPoint;
                        break;
                    case RdmModelElementTarget.RootDevice:
                        id.DeviceId = null;
                        id.ManufacturerId = null;
                        id.TargetModelElement = RdmModelElementTarget.Port;
                        break;
                    case RdmModelElementTarget.SubDevice:
                        id.SubDeviceIndex = null;
                        id.TargetModelElement = RdmModelElementTarget.RootDevice;
                        break;
                }
                RdmTopologyElement parent = GetTopologyElement(id);
                parent?.AddChild(element);
            }
        }
        #endregion Raise-Event Methods
        #endregion Private Methods
        #endregion Methods
        #region IDisposable

        /// <summary>
        /// Disposes and clears the stored elements through Reset on the first call only; later
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                this.Reset();
                this.disposed = true;
            }
        }

        #endregion IDisposable

        #region IRdmRunTimeModel

        #region Properties
        /// <summary>
        /// Exposes the live concurrent dictionary itself, so readers see later adds and removals.
        /// </summary>
        public IReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement> ReadOnlyTopologyElementDictionary => this.topologyElementsById;

        public Torverex.Devices.Rdm.Model.RdmModelManager ModelManager
        {
            get
            {
                return this.modelManager;
            }
            private set
            {
                this.modelManager = value;
            }
        }

        /// <summary>
        /// Takes a snapshot copy of the current values on each access, so later changes do not show
        /// in a list already returned.
        /// </summary>
        public IReadOnlyList<IRdmTopologyElement> TopologyElements => this.topologyElementsById.Values.ToList().AsReadOnly();

        #endregion Properties

        #endregion IRdmRunTimeModel
    }
}
