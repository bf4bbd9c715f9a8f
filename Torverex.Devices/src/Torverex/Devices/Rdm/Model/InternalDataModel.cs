using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using IRdmAttribute = Torverex.Contracts.Internal.Rdm.IRdmAttribute;

namespace Torverex.Devices.Rdm.Model
{
    /// <summary>
    /// Defines the <see cref="InternalDataModel" />
    /// </summary>
    internal sealed class InternalDataModel : IRdmRuntimeModelAccessor, IRdmRunTimeModel, IDisposable
    {
        #region Events

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="IRdmTopologyElement"/> has been added
        /// </summary>
        public event EventHandler<IRdmTopologyElement> NotifyRdmTopologyElementAdded;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="IRdmTopologyElement" /> has been removed
        /// </summary>
        public event EventHandler<IRdmTopologyElement> NotifyRdmTopologyElementRemoved;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="IRdmElement" /> changed
        /// </summary>
        public event EventHandler<IRdmElement> NotifyRdmElementChanged;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="IRdmAttribute" /> changed
        /// </summary>
        public event EventHandler<IRdmAttribute> NotifyRdmAttributeChanged;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when an <see cref="RdmDevice"/> has been lost
        /// </summary>
        public event EventHandler<IRdmTopologyElementId> NotifyRdmDeviceLost;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when an <see cref="RdmDevice"/> has been recovered
        /// </summary>
        public event EventHandler<IRdmTopologyElementId> NotifyRdmDeviceRecovered;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="RdmTopologyElement"/> has been added, removed or changed
        /// </summary>
        public event EventHandler<RdmModelTopologyElementChangedEventArgs> TopologyElementChanged;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a <see cref="RdmElement" /> has been added, removed or changed
        /// </summary>
        public event EventHandler<RdmModelElementChangedEventArgs> RdmElementChanged;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when an attribute value changed
        /// </summary>
        public event EventHandler<RdmModelAttributeChangedEventArgs> RdmAttributeChanged;

        /// <summary>
        /// An <see cref="EventHandler{T}"/> raised when a scheduler priority value changed
        /// </summary>
        public event EventHandler<RdmSchedulerPriorityChangedEventArgs> PriorityChanged;

        #endregion

        public void RaiseRdmDeviceLost(IRdmTopologyElementId id)
        {
            this.NotifyRdmDeviceLost?.Invoke(this, id);
        }

        /// <summary>
        /// Returns null when the id is not in the tree. The lock only covers the lookup, so the
        /// element returned may be removed by another thread right after.
        /// </summary>
        public RdmTopologyElement GetTopologyElement(IRdmTopologyElementId topologyElementId)
        {
            if (this.runtimeTree != null)
            {
                RdmTopologyElement result;
                lock (this.runtimeTree)
                {
                    this.runtimeTree.TryGetValue(topologyElementId, out result);
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the topology element is unknown. The element lookup itself runs
        /// outside the tree lock, on the element's own collection.
        /// </summary>
        public IRdmElement GetElement(IRdmElementId elementId)
        {
            RdmTopologyElement topologyElement;
            bool flag;
            lock (this.runtimeTree)
            {
                flag = this.runtimeTree.TryGetValue(elementId.TopologyElementId, out topologyElement);
            }
            if (flag)
            {
                return topologyElement.GetElement(elementId.ElementIdentifier);
            }
            return null;
        }

        /// <summary>
        /// Returns null only when the topology element is unknown. If the topology element exists
        /// but has no element with the given identifier, GetElement's result is dereferenced
        /// directly.
        /// </summary>
        public IRdmAttribute GetAttribute(IRdmAttributeId attributeId)
        {
            RdmTopologyElement topologyElement;
            bool flag;
            lock (this.runtimeTree)
            {
                flag = this.runtimeTree.TryGetValue(attributeId.TopologyElementId, out topologyElement);
            }
            if (flag)
            {
                return topologyElement.GetElement(attributeId.ElementIdentifier).GetAttribute(attributeId.AttributeIdentifier);
            }
            return null;
        }

        /// <summary>
        /// Ids that are not in the tree are skipped silently, so the result can be shorter than the
        /// input. Each id takes and releases the tree lock on its own, so the result is not one
        /// consistent snapshot.
        /// </summary>
        public ICollection<RdmTopologyElement> GetTopologyElements(IEnumerable<RdmModelElementId> ids)
        {
            if (this.runtimeTree != null)
            {
                List<RdmTopologyElement> list = new List<RdmTopologyElement>();
                foreach (RdmModelElementId id in ids)
                {
                    RdmTopologyElement topologyElement = this.GetTopologyElement(id);
                    if (topologyElement != null)
                    {
                        list.Add(topologyElement);
                    }
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// The ids are copied under the identifier cache lock, and the tree lock is taken only
        /// after the cache lock has been released.
        /// </summary>
        public ICollection<RdmTopologyElement> GetTopologyElements(RdmIdentifier id)
        {
            // FindElementIds copies the cache's set while the cache lock is held, so the set cannot
            // be changed by AddToIdentifierCache or RemoveFromIdentifierCache during enumeration.
            return this.FindTopologyElements(id);
        }

        /// <summary>
        /// Matches on the full topology element id, including its target kind. A port id and a
        /// device id with the same controller are different keys.
        /// </summary>
        public bool ContainsTopologyElement(IRdmTopologyElementId id)
        {
            lock (this.runtimeTree)
            {
                return this.runtimeTree != null && this.runtimeTree.ContainsKey(id);
            }
        }

        /// <summary>
        /// True when at least one element with this fixture identifier is in the tree, on any
        /// controller or port.
        /// </summary>
        public bool ContainsTopologyElement(RdmIdentifier id)
        {
            lock (this.identifierCache)
            {
                return this.identifierCache != null && this.identifierCache.ContainsKey(id);
            }
        }

        /// <summary>
        /// Adds the given <see cref="RdmTopologyElement"/> to the <see cref="RdmTopologyElement"/>
        /// storage
        /// </summary>
        /// <param name="element">The <see cref="RdmTopologyElement"/> to add</param>
        /// <returns>
        /// <see langword="true"/> if the element could be added, <see langword="false"/>
        /// otherwise
        /// </returns>
        public bool AddTopologyElement(RdmTopologyElement element)
        {
            // A null element is rejected by returning false rather than throwing.
            if (element != null)
            {
                RdmModelElementId id = element.Id;
                // An id already in the tree is rejected and nothing is raised, so adding the same
                // id twice keeps the first instance.
                if (!this.ContainsTopologyElement(id))
                {
                    // The check above and this insert use separate lock scopes. Two threads adding
                    // the same id at once can both pass the check, and the second Add then throws.
                    lock (this.runtimeTree)
                    {
                        this.runtimeTree.Add(id, element);
                    }
                    // The caches and the parent link are updated only after the element is in the
                    // tree. The added event is raised last, so handlers see the element, its cache
                    // entries and its parent link already in place.
                    this.AddToIdentifierCache(id);
                    this.AddToRootDeviceCache(id);
                    // Wires the element into its parent only if the parent is already present. A
                    // child added before its parent stays unlinked, because adding the parent
                    // later does not collect existing children.
                    this.AddToParent(element);
                    this.OnTopologyElementAdded(element);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the <see cref="RdmTopologyElement"/> with the given <see cref="RdmModelElementId"/>
        /// </summary>
        /// <param name="elementId">The element id of the element to remove</param>
        public void RemoveTopologyElement(RdmModelElementId elementId)
        {
            // Descendants are removed first and the parent link is cut next. The element is
            // dropped from the tree only after that, because RemoveFromParent looks the element up
            // in the tree.
            if (this.ContainsTopologyElement(elementId))
            {
                RdmTopologyElement topologyElement = this.GetTopologyElement(elementId);
                if (topologyElement != null)
                {
                    // Descendants are taken out of the tree and the caches without raising removed
                    // events and without being disposed here. Only the element named by elementId
                    // gets both.
                    this.RemoveDescendants(elementId);
                    this.RemoveFromParent(elementId);
                    lock (this.runtimeTree)
                    {
                        this.runtimeTree.Remove(elementId);
                    }
                    this.OnTopologyElementRemoved(topologyElement);
                    // Disposed after the removed event, so handlers still see a live element.
                    topologyElement.Dispose();
                }
            }
            // Cache cleanup runs even when the id was not in the tree. This lets stale cache
            // entries be purged by removing an unknown id.
            this.RemoveFromIdentifierCache(elementId);
            this.RemoveFromRootDeviceCache(elementId);
        }

        /// <summary>
        /// Removes all <see cref="RdmTopologyElement"/> objects
        /// </summary>
        public void Reset()
        {
            lock (this.runtimeTree)
            {
                foreach (RdmTopologyElement rdmTopologyElement in this.runtimeTree.Values)
                {
                    rdmTopologyElement.Dispose();
                }
                this.runtimeTree.Clear();
            }
            lock (this.identifierCache)
            {
                this.identifierCache.Clear();
            }
        }

        /// <summary>
        /// Removes all <see cref="RdmTopologyElement" /> objects in the tree of the given one,
        /// except the given one itself
        /// </summary>
        /// <param name="topologyElement">
        /// The <see cref="RdmTopologyElement" /> to clear for
        /// </param>
        public void ClearForTopologyElement(RdmTopologyElement topologyElement)
        {
            List<RdmModelElementId> list = new List<RdmModelElementId>();
            lock (this.runtimeTree)
            {
                foreach (RdmTopologyElement rdmTopologyElement in this.runtimeTree.Values)
                {
                    // Every element whose tree includes the given id matches, the given element
                    // itself included. The id comparison drops the given element so that only its
                    // descendants are removed.
                    if (rdmTopologyElement.IsTreeElement(topologyElement.Id) && !rdmTopologyElement.Id.Equals(topologyElement.Id))
                    {
                        list.Add(rdmTopologyElement.Id);
                    }
                }
            }
            foreach (RdmModelElementId id in list)
            {
                this.RemoveTopologyElement(id);
            }
        }

        /// <summary>
        /// Find all <see cref="RdmModelElementId"/> objects for the given <see cref="RdmIdentifier"/>
        /// </summary>
        /// <param name="uid">The <see cref="RdmIdentifier"/> to search for</param>
        /// <returns>The found <see cref="RdmModelElementId"/> objects or null</returns>
        public ICollection<RdmModelElementId> FindElementIds(RdmIdentifier uid)
        {
            lock (this.identifierCache)
            {
                if (this.identifierCache.ContainsKey(uid))
                {
                    return new HashSet<RdmModelElementId>(this.identifierCache[uid]);
                }
            }
            return null;
        }

        /// <summary>
        /// Find all <see cref="RdmTopologyElement"/> objects for the given <see cref="RdmIdentifier"/>
        /// </summary>
        /// <param name="uid">The <see cref="RdmIdentifier"/> to search for</param>
        /// <returns>The found <see cref="RdmTopologyElement"/> objects</returns>
        public ICollection<RdmTopologyElement> FindTopologyElements(RdmIdentifier uid)
        {
            List<RdmTopologyElement> list = new List<RdmTopologyElement>();
            ICollection<RdmModelElementId> collection = this.FindElementIds(uid);
            if (collection != null)
            {
                list.AddRange(this.GetTopologyElements(collection));
            }
            return list;
        }

        /// <summary>
        /// Builds the device's id from the root device's controller, port, manufacturer and device.
        /// Each element becomes a property, with every attribute converted to its text value. An
        /// unknown device gives an empty list, not null.
        /// </summary>
        public IList<IRdmProperty> GetRdmProperties(IRdmRootDevice rootDevice)
        {
            List<IRdmProperty> list = new List<IRdmProperty>();
            if (rootDevice == null)
            {
                return list;
            }
            RdmModelElementId id = new RdmModelElementId(rootDevice.ControllerId, RdmModelElementTarget.RdmDevice)
            {
                PortId = rootDevice.PortIndex,
                ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId
            };
            RdmTopologyElement topologyElement = this.GetTopologyElement(id);
            if (topologyElement != null)
            {
                foreach (KeyValuePair<string, RdmElement> keyValuePair in topologyElement.ReadOnlyElementsDictionary)
                {
                    List<Torverex.Contracts.Rdm.IRdmAttribute> list2 = new List<Torverex.Contracts.Rdm.IRdmAttribute>();
                    foreach (KeyValuePair<string, RdmAttributeBase> keyValuePair2 in keyValuePair.Value.AttributesReadOnly)
                    {
                        list2.Add(new RdmAttribute(keyValuePair2.Key, keyValuePair2.Value.GetTextValue()));
                    }
                    list.Add(new RdmProperty(keyValuePair.Key, list2));
                }
            }
            return list;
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
                    return new RdmRootDevice(deviceId, this.rdmAccessor, this);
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
            return new RdmController(displayName, controllerId, this.rdmAccessor, this, this.rdmAccessor.GetPortIndicesForController(controllerId));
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
            lock (this.identifierCache)
            {
                if (this.identifierCache.TryGetValue(key, out var value))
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
            lock (this.identifierCache)
            {
                if (this.identifierCache.TryGetValue(key, out var value))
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
            lock (this.identifierCache)
            {
                if (this.identifierCache.TryGetValue(key, out var value))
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
            if (this.runtimeTree != null)
            {
                lock (this.runtimeTree)
                {
                    foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in this.runtimeTree)
                    {
                        if (keyValuePair.Key.IsController())
                        {
                            RdmStringAttribute rdmStringAttribute = keyValuePair.Value?.GetAttribute("LabelId", "LabelId") as RdmStringAttribute;
                            list.Add(new RdmController(rdmStringAttribute?.Value ?? string.Empty, keyValuePair.Key.ControllerGuid, this.rdmAccessor, this, this.rdmAccessor.GetPortIndicesForController(keyValuePair.Key.ControllerGuid)));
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
            lock (this.runtimeTree)
            {
                foreach (RdmTopologyElement rdmTopologyElement in this.runtimeTree.Values)
                {
                    if (rdmTopologyElement.Id.IsRootDevice() && rdmTopologyElement.Id.ManufacturerId.HasValue && rdmTopologyElement.Id.DeviceId.HasValue)
                    {
                        RdmDeviceId deviceId = new RdmDeviceId
                        {
                            ManufacturerId = rdmTopologyElement.Id.ManufacturerId.Value,
                            DeviceId = rdmTopologyElement.Id.DeviceId.Value
                        };
                        list.Add(new RdmRootDevice(deviceId, this.rdmAccessor, this));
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
            lock (this.runtimeTree)
            {
                if (this.runtimeTree.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.Port)
                {
                    PortId = new byte?(portId)
                }, out var topologyElement))
                {
                    foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in topologyElement.ReadOnlyChildrenCollection)
                    {
                        if (keyValuePair.Key.DeviceId.HasValue && keyValuePair.Key.ManufacturerId.HasValue)
                        {
                            list.Add(new RdmRootDevice(new RdmDeviceId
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
                    RdmModelElementId partialId = new RdmModelElementId(controllerId, RdmModelElementTarget.Port)
                    {
                        PortId = new byte?(rdmPort.Index)
                    };
                    // The tree lock is taken again for each port. Devices added between ports can
                    // show up for later ports only.
                    lock (this.runtimeTree)
                    {
                        foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in this.runtimeTree)
                        {
                            // Includes only entries at or below the port that are root devices and
                            // carry both ids. Subdevices under those devices are filtered out by
                            // IsRootDevice.
                            if (partialId.IsDescendantFrom(keyValuePair.Key) && keyValuePair.Key.DeviceId.HasValue && keyValuePair.Key.ManufacturerId.HasValue && keyValuePair.Key.IsRootDevice())
                            {
                                list.Add(new RdmRootDevice(new RdmDeviceId
                                {
                                    ManufacturerId = keyValuePair.Key.ManufacturerId.Value,
                                    DeviceId = keyValuePair.Key.DeviceId.Value
                                }, this.rdmAccessor, this));
                            }
                        }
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
            if (rootDevice == null)
            {
                return null;
            }
            RdmModelElementId id = new RdmModelElementId(rootDevice.ControllerId, RdmModelElementTarget.RdmDevice)
            {
                PortId = rootDevice.PortIndex,
                ManufacturerId = rootDevice.ManufacturerId,
                DeviceId = rootDevice.DeviceId
            };
            RdmTopologyElement topologyElement = this.GetTopologyElement(id);
            RdmProperty result = null;
            if (topologyElement != null)
            {
                if (topologyElement.ReadOnlyElementsDictionary.TryGetValue(identifier, out var value))
                {
                    List<Torverex.Contracts.Rdm.IRdmAttribute> list = new List<Torverex.Contracts.Rdm.IRdmAttribute>();
                    foreach (KeyValuePair<string, RdmAttributeBase> keyValuePair in value.AttributesReadOnly)
                    {
                        list.Add(new RdmAttribute(keyValuePair.Key, keyValuePair.Value.GetTextValue()));
                    }
                    result = new RdmProperty(identifier, list);
                }
                return result;
            }
            return result;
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
            lock (this.runtimeTree)
            {
                if (this.runtimeTree.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.RdmDevice)
                {
                    PortId = new byte?(portId),
                    ManufacturerId = new ushort?(deviceId.ManufacturerId),
                    DeviceId = new uint?(deviceId.DeviceId)
                }, out var _))
                {
                    return new RdmRootDevice(deviceId, this.rdmAccessor, this);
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
            lock (this.runtimeTree)
            {
                if (this.runtimeTree.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.Controller), out var topologyElement))
                {
                    foreach (KeyValuePair<IRdmTopologyElementId, RdmTopologyElement> keyValuePair in topologyElement.ReadOnlyChildrenCollection)
                    {
                        if (keyValuePair.Key.IsPort() && keyValuePair.Value.ReadOnlyChildrenCollection.TryGetValue(new RdmModelElementId(controllerId, RdmModelElementTarget.RdmDevice)
                        {
                            PortId = keyValuePair.Key.PortId,
                            ManufacturerId = new ushort?(deviceId.ManufacturerId),
                            DeviceId = new uint?(deviceId.DeviceId)
                        }, out var _))
                        {
                            return new RdmRootDevice(deviceId, this.rdmAccessor, this);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the required dependencies
        /// </summary>
        /// <param name="rdmModelManager">The <see cref="RdmModelManager"/></param>
        /// <param name="rdmAccessor">The <see cref="IRdmAccessor"/></param>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the dependencies were already set
        /// </exception>
        public void SetDependencies(RdmModelManager rdmModelManager, IRdmAccessor rdmAccessor)
        {
            if (this.ModelManager == null)
            {
                this.ModelManager = rdmModelManager;
            }
            else
            {
                throw new InvalidOperationException("The model manager has already been set.");
            }
            if (this.rdmAccessor == null)
            {
                this.rdmAccessor = rdmAccessor;
                return;
            }
            throw new InvalidOperationException("The rdm accessor has already been set.");
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmElementChanged" /> and
        /// <see cref="EventHandler{T}" /> <see cref="NotifyRdmElementChanged" />
        /// </summary>
        /// <param name="element">The element that was changed</param>
        /// <param name="type">The change type</param>
        internal void OnElementChanged(RdmElement element, RdmModelEventType type = RdmModelEventType.Changed)
        {
            this.RdmElementChanged?.Invoke(this, new RdmModelElementChangedEventArgs(element, type));
            this.NotifyRdmElementChanged?.Invoke(this, element);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmElementChanged" /> for
        /// <see cref="RdmModelEventType.Added" />
        /// </summary>
        /// <param name="element">The element that was changed</param>
        internal void OnElementAdded(RdmElement element)
        {
            this.OnElementChanged(element, RdmModelEventType.Added);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmElementChanged" /> for
        /// <see cref="RdmModelEventType.Removed" />
        /// </summary>
        /// <param name="element">The element that was changed</param>
        internal void OnElementRemoved(RdmElement element)
        {
            this.OnElementChanged(element, RdmModelEventType.Removed);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" />
        /// </summary>
        /// <typeparam name="T">The <see cref="Type" /> of the attribute value</typeparam>
        /// <param name="attribute">The <see cref="RdmAttribute{T}" /> it has changed</param>
        /// <param name="oldValue">The value of this attribute before it has changed</param>
        /// <param name="newValue">The value of this attribute after it has changed</param>
        /// <param name="isScheduledGeneric">
        /// A value indicating whether the change results from a scheduling operation or not
        /// </param>
        internal void OnAttributeChanged<T>(RdmAttribute<T> attribute, T oldValue, T newValue, bool isScheduledGeneric = false)
        {
            this.RaiseAttributeChanged<T>(attribute, RdmModelEventType.Changed, oldValue, newValue, isScheduledGeneric);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" />
        /// </summary>
        /// <param name="attribute">The attribute it has changed</param>
        /// <param name="isScheduledGeneric">
        /// A value indicating whether the change results from a scheduling operation or not
        /// </param>
        internal void OnAttributeChanged(RdmAttributeBase attribute, bool isScheduledGeneric = false)
        {
            this.RaiseAttributeChanged(attribute, RdmModelEventType.Changed, isScheduledGeneric);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" /> for <see cref="RdmModelEventType.Confirmed" />
        /// </summary>
        /// <param name="attribute">The attribute it has changed</param>
        /// <param name="isScheduledGeneric">
        /// A value indicating whether the change results from a scheduling operation or not
        /// </param>
        internal void OnAttributeConfirmed(RdmAttributeBase attribute, bool isScheduledGeneric = false)
        {
            this.RaiseAttributeChanged(attribute, RdmModelEventType.Confirmed, isScheduledGeneric);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" /> for <see cref="RdmModelEventType.Added" />
        /// </summary>
        /// <param name="attribute">The attribute it has changed</param>
        internal void OnAttributeAdded(RdmAttributeBase attribute)
        {
            this.RaiseAttributeChanged(attribute, RdmModelEventType.Added, false);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" /> for <see cref="RdmModelEventType.Removed" />
        /// </summary>
        /// <param name="attribute">The attribute it has changed</param>
        internal void OnAttributeRemoved(RdmAttributeBase attribute)
        {
            this.RaiseAttributeChanged(attribute, RdmModelEventType.Removed, false);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="PriorityChanged" />
        /// </summary>
        /// <param name="arguments">
        /// The <see cref="RdmSchedulerPriorityChangedEventArgs" />
        /// </param>
        internal void OnPriorityChanged(RdmSchedulerPriorityChangedEventArgs arguments)
        {
            this.PriorityChanged?.Invoke(this, arguments);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="NotifyRdmDeviceRecovered" />
        /// </summary>
        /// <param name="identifier">The id of the recovered device</param>
        internal void OnRdmDeviceRecovered(IRdmTopologyElementId identifier)
        {
            this.NotifyRdmDeviceRecovered?.Invoke(this, identifier);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="TopologyElementChanged" />
        /// </summary>
        /// <param name="topologyElement">The <see cref="RdmTopologyElement" /> which changed</param>
        /// <param name="type">The change type</param>
        private void RaiseTopologyElementChanged(RdmTopologyElement topologyElement, RdmModelEventType type)
        {
            this.TopologyElementChanged?.Invoke(this, new RdmModelTopologyElementChangedEventArgs(topologyElement, type));
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" />
        /// </summary>
        /// <param name="attribute">The attribute it has changed</param>
        /// <param name="type">The change type</param>
        /// <param name="isScheduledGeneric">
        /// A value indicating whether the change results from a scheduling operation or not
        /// </param>
        private void RaiseAttributeChanged(RdmAttributeBase attribute, RdmModelEventType type, bool isScheduledGeneric = false)
        {
            this.RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs(attribute, type, isScheduledGeneric));
            this.NotifyRdmAttributeChanged?.Invoke(this, attribute);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="RdmAttributeChanged" /> and
        /// <see cref="NotifyRdmAttributeChanged" />
        /// </summary>
        /// <typeparam name="T">The <see cref="Type" /> of the attribute value</typeparam>
        /// <param name="attribute">The <see cref="RdmAttribute{T}" /> it has changed</param>
        /// <param name="type">The change type</param>
        /// <param name="oldValue">The value of this attribute before it has changed</param>
        /// <param name="newValue">The value of this attribute after it has changed</param>
        /// <param name="isScheduledGeneric">
        /// A value indicating whether the change results from a scheduling operation or not
        /// </param>
        private void RaiseAttributeChanged<T>(RdmAttribute<T> attribute, RdmModelEventType type, T oldValue, T newValue, bool isScheduledGeneric = false)
        {
            this.RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs<T>(attribute, type, oldValue, newValue, isScheduledGeneric));
            this.NotifyRdmAttributeChanged?.Invoke(this, attribute);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="TopologyElementChanged" /> and
        /// <see cref="NotifyRdmTopologyElementAdded" />
        /// </summary>
        /// <param name="topologyElement">
        /// The new <see cref="RdmTopologyElement" />
        /// </param>
        private void OnTopologyElementAdded(RdmTopologyElement topologyElement)
        {
            this.RaiseTopologyElementChanged(topologyElement, RdmModelEventType.Added);
            this.NotifyRdmTopologyElementAdded?.Invoke(this, topologyElement);
        }

        /// <summary>
        /// Raises the <see cref="EventHandler{T}" /> <see cref="TopologyElementChanged" /> and
        /// <see cref="NotifyRdmTopologyElementRemoved" />
        /// </summary>
        /// <param name="topologyElement">The <see cref="RdmTopologyElement" /> that was removed</param>
        private void OnTopologyElementRemoved(RdmTopologyElement topologyElement)
        {
            this.RaiseTopologyElementChanged(topologyElement, RdmModelEventType.Removed);
            this.NotifyRdmTopologyElementRemoved?.Invoke(this, topologyElement);
        }

        /// <summary>
        /// Removes the given <see cref="RdmModelElementId" /> from the identifier cache
        /// </summary>
        /// <param name="id">
        /// The <see cref="RdmModelElementId" /> which will be removed from the cache
        /// </param>
        private void RemoveFromIdentifierCache(RdmModelElementId id)
        {
            lock (this.identifierCache)
            {
                RdmIdentifier? identifier = id.ToFixtureIdentifier();
                if (identifier.HasValue && this.identifierCache.TryGetValue(identifier.Value, out var value))
                {
                    value.Remove(id);
                    if (value.Count == 0)
                    {
                        this.identifierCache.Remove(identifier.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the given <see cref="RdmModelElementId" /> to the identifier cache
        /// </summary>
        /// <param name="id">
        /// The <see cref="RdmModelElementId" /> which will be added to the cache
        /// </param>
        private void AddToIdentifierCache(RdmModelElementId id)
        {
            lock (this.identifierCache)
            {
                RdmIdentifier? identifier = id.ToFixtureIdentifier();
                if (identifier.HasValue)
                {
                    if (!this.identifierCache.ContainsKey(identifier.Value))
                    {
                        this.identifierCache.Add(identifier.Value, new HashSet<RdmModelElementId>());
                    }
                    this.identifierCache[identifier.Value].Add(id);
                }
            }
        }

        /// <summary>
        /// Adds the given root device <see cref="RdmModelElementId" /> to the root device cache
        /// </summary>
        /// <param name="id">
        /// The <see cref="RdmModelElementId" /> which will be added to the cache
        /// </param>
        private void AddToRootDeviceCache(RdmModelElementId id)
        {
            if (id.IsRootDevice() && id.PortId.HasValue)
            {
                lock (this.rootDeviceCache)
                {
                    ControllerPort controllerPort = new ControllerPort(id.ControllerGuid, id.PortId.Value);
                    if (!this.rootDeviceCache.ContainsKey(controllerPort))
                    {
                        this.rootDeviceCache.Add(controllerPort, new HashSet<RdmUniqueId>());
                    }
                    RdmUniqueId? uniqueId = id.ToUniqueId();
                    if (uniqueId.HasValue)
                    {
                        this.rootDeviceCache[controllerPort].Add(uniqueId.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given root device <see cref="RdmModelElementId" /> from the root device cache
        /// </summary>
        /// <param name="id">
        /// The <see cref="RdmModelElementId" /> which will be removed from the cache
        /// </param>
        private void RemoveFromRootDeviceCache(RdmModelElementId id)
        {
            if (id.IsRootDevice() && id.PortId.HasValue)
            {
                lock (this.rootDeviceCache)
                {
                    ControllerPort controllerPort = new ControllerPort(id.ControllerGuid, id.PortId.Value);
                    if (this.rootDeviceCache.TryGetValue(controllerPort, out var value))
                    {
                        RdmUniqueId? uniqueId = id.ToUniqueId();
                        if (uniqueId.HasValue)
                        {
                            value.Remove(uniqueId.Value);
                        }
                        // Empty sets are dropped even when the id yielded no unique id. This also
                        // purges an empty set left by the add path.
                        if (value.Count == 0)
                        {
                            this.rootDeviceCache.Remove(controllerPort);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the descendants of the <see cref="RdmTopologyElement" /> with the given
        /// <see cref="RdmModelElementId" /> from this instance
        /// </summary>
        /// <param name="elementId">The element id of the element whose descendants are removed</param>
        private void RemoveDescendants(RdmModelElementId elementId)
        {
            lock (this.runtimeTree)
            {
                List<RdmModelElementId> list = new List<RdmModelElementId>();
                foreach (RdmTopologyElement rdmTopologyElement in this.runtimeTree.Values)
                {
                    if (elementId.IsDescendantFrom(rdmTopologyElement.Id))
                    {
                        list.Add(rdmTopologyElement.Id);
                    }
                }
                foreach (RdmModelElementId id in list)
                {
                    // Entries are removed straight from the tree, without unlinking them from the
                    // parent, raising removed events or disposing them.
                    this.runtimeTree.Remove(id);
                    // Takes the identifier cache lock while holding the tree lock. No code path
                    // takes the tree lock while holding the cache lock.
                    this.RemoveFromIdentifierCache(id);
                    this.RemoveFromRootDeviceCache(id);
                }
            }
        }

        /// <summary>
        /// Removes the <see cref="RdmTopologyElement" /> with the given id from its parent
        /// </summary>
        /// <param name="elementId">
        /// The id of the <see cref="RdmTopologyElement" /> to remove from its parent
        /// </param>
        private void RemoveFromParent(RdmModelElementId elementId)
        {
            if (this.runtimeTree != null)
            {
                lock (this.runtimeTree)
                {
                    // RdmModelElementId is copied on assignment, so clearing fields changes only
                    // this local id, not elementId. For example, a device on controller C, port 2
                    // maps to port id (C, 2), with the manufacturer and device cleared.
                    RdmModelElementId parentId = elementId;
                    switch (elementId.TargetModelElement)
                    {
                    case RdmModelElementTarget.RdmDevice:
                        parentId.DeviceId = null;
                        parentId.ManufacturerId = null;
                        parentId.TargetModelElement = RdmModelElementTarget.Port;
                        break;
                    case RdmModelElementTarget.SubDevice:
                        parentId.SubDeviceIndex = null;
                        parentId.TargetModelElement = RdmModelElementTarget.RdmDevice;
                        break;
                    case RdmModelElementTarget.Port:
                        parentId.PortId = null;
                        parentId.TargetModelElement = RdmModelElementTarget.Controller;
                        break;
                    case RdmModelElementTarget.Controller:
                        // Controllers are roots and have no parent to unlink from.
                        return;
                    }
                    // Safe to call under the held lock, because the monitor is re-entrant on the
                    // same thread.
                    RdmTopologyElement topologyElement = this.GetTopologyElement(parentId);
                    RdmTopologyElement topologyElement2 = this.GetTopologyElement(elementId);
                    if (topologyElement != null && topologyElement2 != null)
                    {
                        topologyElement.RemoveChild(topologyElement2);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="RdmTopologyElement" /> to its parent
        /// </summary>
        /// <param name="element">The <see cref="RdmTopologyElement" /> to add</param>
        private void AddToParent(RdmTopologyElement element)
        {
            if (this.runtimeTree != null && element != null)
            {
                // The same parent derivation as RemoveFromParent; both must stay in step. A
                // subdevice's parent is the root device with the same controller, port,
                // manufacturer and device.
                RdmModelElementId id = element.Id;
                switch (element.Id.TargetModelElement)
                {
                case RdmModelElementTarget.RdmDevice:
                    id.DeviceId = null;
                    id.ManufacturerId = null;
                    id.TargetModelElement = RdmModelElementTarget.Port;
                    break;
                case RdmModelElementTarget.SubDevice:
                    id.SubDeviceIndex = null;
                    id.TargetModelElement = RdmModelElementTarget.RdmDevice;
                    break;
                case RdmModelElementTarget.Port:
                    id.PortId = null;
                    id.TargetModelElement = RdmModelElementTarget.Controller;
                    break;
                case RdmModelElementTarget.Controller:
                    return;
                }
                RdmTopologyElement topologyElement = this.GetTopologyElement(id);
                if (topologyElement != null)
                {
                    topologyElement.AddChild(element);
                }
            }
        }

        /// <summary>
        /// Defines the cache
        /// </summary>
        private readonly Dictionary<RdmIdentifier, HashSet<RdmModelElementId>> identifierCache = new Dictionary<RdmIdentifier, HashSet<RdmModelElementId>>();

        /// <summary>
        /// Defines the root device cache
        /// </summary>
        private readonly Dictionary<ControllerPort, HashSet<RdmUniqueId>> rootDeviceCache = new Dictionary<ControllerPort, HashSet<RdmUniqueId>>();

        /// <summary>
        /// Defines the runtimeTree
        /// </summary>
        private readonly Dictionary<IRdmTopologyElementId, RdmTopologyElement> runtimeTree = new Dictionary<IRdmTopologyElementId, RdmTopologyElement>();

        /// <summary>
        /// Defines the ReadOnlyTopologyElementDictionary
        /// </summary>
        public ReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement> ReadOnlyTopologyElementDictionary
        {
            get
            {
                ReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement> result;
                lock (this.runtimeTree)
                {
                    // Returns a copy taken under the lock. Later changes to the model do not show
                    // in it, but the elements are shared instances.
                    result = new ReadOnlyDictionary<IRdmTopologyElementId, RdmTopologyElement>(new Dictionary<IRdmTopologyElementId, RdmTopologyElement>(this.runtimeTree));
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the Model
        /// </summary>
        public RdmModelManager ModelManager { get; private set; }

        public IReadOnlyList<IRdmTopologyElement> TopologyElements
        {
            get
            {
                lock (this.runtimeTree)
                {
                    ReadOnlyCollection<RdmTopologyElement> result;
                    if (this.runtimeTree == null)
                    {
                        result = null;
                    }
                    else
                    {
                        // A snapshot list of the elements at the time of the call.
                        result = this.runtimeTree.Values.ToList<RdmTopologyElement>().AsReadOnly();
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The <see cref="IRdmAccessor"/>
        /// </summary>
        private IRdmAccessor rdmAccessor;
        
        /// <summary>
        /// Defines the disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalDataModel"/> class.
        /// </summary>
        public InternalDataModel()
        {
        }

        /// <summary>
        /// Dispose all <see cref="RdmTopologyElement"/> objects
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.Reset();
                this.disposed = true;
            }
        }
    }
}
