/*
 * Keeps a DMX dispatcher in step with the system topology. Each DMX interface in the current
 * device-to-interface mapping gets one dispatcher module, and each master bus interface on a DMX
 * bus gets that bus's renderer universe mapped at its output index. Topology callbacks and
 * renderer enable changes only edit the bus tables and set a dirty flag under the configuration
 * lock. UpdateEntities then adds and removes modules when the mapping object changes, and on a
 * dirty pass it unmaps stale bus links and maps new ones. The renderer used is the last enabled
 * one in the array, chosen at construction and again on every enabled-state change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
    public sealed class DmxDispatcherConfigUpdater : ShowTopologyObserver, IEngineModuleConfigUpdater
    {
        #region Fields
#region MappingAndUniverses
        private readonly DmxInterfaceMap m_InterfaceMap;

        private readonly DmxDispatcher m_Dispatcher;

        private readonly DmxOutputUniversesObserver m_UniversesObserver;

        /// <summary>
        /// Every candidate renderer; each one is subscribed to once, in the constructor.
        /// </summary>
        private readonly DmxRendererConfigUpdater[] m_Renderers;

        /// <summary>
        /// Renderer whose universes get mapped; null when none is enabled, and then no new links
        /// are mapped.
        /// </summary>
        private DmxRendererConfigUpdater m_Renderer;
        /// <summary>
        /// Mapping handled by the last UpdateEntities, compared by reference, so a new mapping
        /// object counts as a change even when its contents are equal. Null until the first call.
        /// </summary>
        private ReadOnlyDictionary<ISystemDevice, IDmxInterface> m_Dmx2IntMapping;
        
        /// <summary>
        /// Set by callbacks and by a mapping change, and read by the next UpdateEntities.
        /// </summary>
        private volatile bool m_Dirty;
        #endregion

        /// <summary>
        /// One dispatcher module per DMX interface; once the first part of UpdateEntities has run,
        /// it holds exactly the interfaces of the current mapping.
        /// </summary>
        private readonly Dictionary<IDmxInterface, DispatchableDmxInterface> m_Int2Module = new Dictionary<IDmxInterface, DispatchableDmxInterface>();
        /// <summary>
        /// Master bus interfaces whose universe is currently mapped on a module, each with the bus
        /// that mapping was made for.
        /// </summary>
        private readonly Dictionary<IBusInterface, IBus> m_ConnectedBus2MasterBus = new Dictionary<IBusInterface, IBus>();
        /// <summary>
        /// Every known master bus interface on a DMX bus, with its bus, taken from the model and
        /// from connect and disconnect callbacks; the dirty pass works toward this state.
        /// </summary>
        private readonly Dictionary<IBusInterface, IBus> m_Bus2MasterBus = new Dictionary<IBusInterface, IBus>();
        #endregion

        public DmxDispatcherConfigUpdater(
          ISystemModel model,
          DmxDispatcher dispatcher,
          DmxInterfaceMap interfaceMap,
          DmxRendererConfigUpdater[] renderers,
          DmxOutputUniversesObserver universesObserver)
          : base(model)
        {
            m_UniversesObserver = universesObserver;
            m_Dispatcher = dispatcher;
            m_Renderers = renderers;
            m_InterfaceMap = interfaceMap;

            // The loop does not stop at a match, so when several renderers are enabled the last
            // one in the array wins.
            for (int i = 0; i < m_Renderers.Length; i++)
            {
                if (renderers[i].Renderer.Enabled)
                {
                    m_Renderer = renderers[i];
                }
            }

            for (int i = 0; i < m_Renderers.Length; i++)
            {
                m_Renderers[i].Renderer.IsEnabledChanged += Renderer_IsEnabledChanged;
            }
        }

        #region IEngineModuleConfigUpdater Members
        private readonly object m_CfgLock = new object();

        public void LockConfiguration()
        {
            // Monitor locks are reentrant per thread, so a thread holding this lock can still
            // enter the lock blocks inside UpdateEntities.
            System.Threading.Monitor.Enter(m_CfgLock);
        }

        public void UnlockConfiguration()
        {
            System.Threading.Monitor.Exit(m_CfgLock);
        }

        public void UpdateEntities()
        {
            var dmxMap = m_InterfaceMap.GetCurrentMapping();

            // Only a new mapping object triggers module changes. On the first call the stored
            // mapping is null, so a non-null mapping is handled.
            if (m_Dmx2IntMapping != dmxMap)
            {
                m_Dirty = true;

                // Despite its name, this set holds every interface in the new mapping. Known
                // interfaces absent from it are torn down, and those in it without a module are
                // added.
                HashSet<IDmxInterface> missing = new HashSet<IDmxInterface>(dmxMap.Values);
                // Loops over a copy of the keys because entries are removed inside the loop. On
                // the first call the dictionary is empty, so the still-null old mapping is never
                // read.
                foreach (var disposed in new List<IDmxInterface>(m_Int2Module.Keys))
                {
                    if (!missing.Contains(disposed))
                    {
                        var module = m_Int2Module[disposed];
                        // Searches the old mapping for the device that owned the vanished
                        // interface, so its master links can be unmapped before the module is
                        // removed.
                        var pair = m_Dmx2IntMapping.First(p => p.Value == disposed);
                        foreach (var doi in pair.Key.BusInterfaces)
                        {
                            // Remove returns true only for links that were actually mapped, so
                            // only those are unmapped; a negative output index is skipped.
                            if (doi.Descriptor.Type == DmxMasterBusInterface.Type &&
                                m_ConnectedBus2MasterBus.Remove(doi))
                            {
                                int office = doi.GetDmxOutputIndex();
                                if (office >= 0)
                                {
                                    module.UnMapUniverse(office);
                                }
                            }
                        }
                        m_Dispatcher.RemoveInterface(module);
                        m_Int2Module.Remove(disposed);
                    }
                }

                foreach (var added in missing)
                {
                    if (!m_Int2Module.ContainsKey(added))
                    {
                        // After this loop every interface in the new mapping has a module, and the
                        // indexer in the mapping pass below relies on that.
                        m_Int2Module[added] = m_Dispatcher.AddInterface(added);
                    }
                }

                m_Dmx2IntMapping = dmxMap;
            }

            if (m_Dirty)
            {
                // Cleared before the work rather than after, so a callback that sets the flag
                // during this pass causes another pass on the next call.
                m_Dirty = false;

                foreach (var b2b in new Dictionary<IBusInterface, IBus>(m_ConnectedBus2MasterBus))
                {
                    var busIface = b2b.Key;
                    var bus = b2b.Value;
                    lock (m_CfgLock)
                    {
                        IBus mstBus;
                        // A link is stale when its interface has left the known set or now belongs
                        // to another bus. It is unmapped if its device still has an interface with
                        // a module, and it is forgotten either way.
                        if (!m_Bus2MasterBus.TryGetValue(busIface, out mstBus) ||
                            !ReferenceEquals(mstBus, bus))
                        {
                            var sysdev = busIface.Device;
                            IDmxInterface iface;
                            if (dmxMap.TryGetValue(sysdev, out iface))
                            {
                                int ouoffice = busIface.GetDmxOutputIndex();
                                DispatchableDmxInterface module;
                                if (ouoffice >= 0 &&
                                    m_Int2Module.TryGetValue(iface, out module))
                                {
                                    module.UnMapUniverse(ouoffice);
                                }
                            }
                            m_ConnectedBus2MasterBus.Remove(busIface);
                        }
                    }
                }

                lock (m_CfgLock)
                {
                    // With no enabled renderer nothing is mapped, and unconnected links wait for a
                    // later dirty pass.
                    if (m_Renderer != null)
                    {
                        foreach (var mstIface2Bus in m_Bus2MasterBus)
                        {
                            var busIface = mstIface2Bus.Key;
                            var mstBus = mstIface2Bus.Value;

                            // Only unconnected interfaces are mapped, so repeated passes never map
                            // the same link twice.
                            if (!m_ConnectedBus2MasterBus.ContainsKey(busIface))
                            {
                                var sysdev = busIface.Device;
                                IDmxInterface iface;
                                if (dmxMap.TryGetValue(sysdev, out iface))
                                {
                                    int outoffice = busIface.GetDmxOutputIndex();
                                    if (outoffice >= 0)
                                    {
                                        var spec = m_UniversesObserver.GetUniverseSpec(mstBus);
                                        var universe = m_Renderer.GetUniverse(spec);
                                        // When the renderer has no universe for this bus's spec,
                                        // the link stays unconnected and is tried again only on a
                                        // later dirty pass.
                                        if (universe != null)
                                        {
                                            m_Int2Module[iface].MapUniverse(outoffice, universe);
                                            m_ConnectedBus2MasterBus[busIface] = mstBus;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void UpdateReferences()
        {
        }
        #endregion

        #region ShowTopologyObserver members
        protected override void Clear()
        {
            lock (m_CfgLock)
            {
                Clear_i();
            }
        }

        /// <summary>
        /// Rebuilds the known links from scratch: each bus of the DMX type contributes its
        /// master-role devices of the master interface type. Clear_i has already unmapped the
        /// connected links, so the next UpdateEntities maps them all again.
        /// </summary>
        protected override void LoadFromModel(UpdateCallerType callerType)
        {
            lock (m_CfgLock)
            {
                Clear_i();

                foreach (var bus in Model.Busses)
                {
                    if (bus.Type == DmxBus.Type)
                    {
                        foreach (var doi in bus.GetRole(DmxBus.MasterRole).Devices)
                        {
                            if (doi.Descriptor.Type == DmxMasterBusInterface.Type)
                            {
                                m_Bus2MasterBus[doi] = bus;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only records the link; mapping happens on the next UpdateEntities. A reconnect to
        /// another bus overwrites the entry, and the stale check there then treats it as a bus
        /// change.
        /// </summary>
        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
            {
                lock (m_CfgLock)
                {
                    m_Bus2MasterBus[busInterface] = role.Bus;
                    m_Dirty = true;
                }
            }
        }

        protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
        {
            if (busInterface.Descriptor.Type == DmxMasterBusInterface.Type)
            {
                lock (m_CfgLock)
                {
                    // Removing the entry makes a connected link stale, so the next dirty pass
                    // unmaps it.
                    m_Bus2MasterBus.Remove(busInterface);
                    m_Dirty = true;
                }
            }
        }
        #endregion

        #region Other
        /// <summary>
        /// Re-selects the last enabled renderer the same way the constructor does.
        /// </summary>
        private void Renderer_IsEnabledChanged(object sender, EventArgs e)
        {
            lock (m_CfgLock)
            {
                // Every renderer stays subscribed once from the constructor, so a later enable is
                // still seen.
                m_Renderer = null;

                for (int i = 0; i < m_Renderers.Length; i++)
                {
                    if (m_Renderers[i].Renderer.Enabled)
                    {
                        m_Renderer = m_Renderers[i];
                    }
                }

                // Drops every connected record without unmapping it, so the next dirty pass maps
                // every known master interface again with the chosen renderer's universes.
                m_ConnectedBus2MasterBus.Clear();
                m_Dirty = true;
            }
        }

        /// <summary>
        /// Called with the configuration lock held. Unmaps each connected link whose device and
        /// module can still be found, then empties both bus tables; modules are kept.
        /// </summary>
        private void Clear_i()
        {
            // Before the first UpdateEntities no mapping exists and nothing has been connected, so
            // unmapping is skipped.
            if (m_Dmx2IntMapping != null)
            {
                foreach (var b2b in m_ConnectedBus2MasterBus)
                {
                    IDmxInterface iface;
                    DispatchableDmxInterface module;
                    int office = b2b.Key.GetDmxOutputIndex();
                    if (office >= 0 &&
                        m_Dmx2IntMapping.TryGetValue(b2b.Key.Device, out iface) &&
                        m_Int2Module.TryGetValue(iface, out module))
                    {
                        module.UnMapUniverse(office);
                    }
                }
            }
            m_Bus2MasterBus.Clear();
            m_ConnectedBus2MasterBus.Clear();
            m_Dirty = true;
        }
        #endregion
    }
}
