/*
 * Keeps the renderer's DMX output universes in step with the universe specifications: one universe
 * per spec, created on first sight, refreshed when needed and deleted once its spec is gone.
 * Events from the specs and from channel group managers only record which specs changed, or that
 * some group changed. UpdateEntities combines those records with each mapper's current function
 * array and calls every mapper's MapChannels for each universe that needs an update. Locking is
 * delegated to the specification object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
    public sealed class DmxRendererConfigUpdater : IEngineModuleConfigUpdater
    {
        #region Fields
        /// <summary>
        /// Specs named by mapping or universe events since the last UpdateEntities; emptied at its
        /// end.
        /// </summary>
        private readonly HashSet<DmxOutputUniverseSpec> m_UniversesToUpdate =
          new HashSet<DmxOutputUniverseSpec>();

        private readonly ChannelSpecToUniverseAddressConverter[] m_ChannelToUniverseMappers;

        /// <summary>
        /// Last function array seen for each mapper at the same index, compared by reference.
        /// Entries start null, so the first call marks functions as changed when GetChannels
        /// returns an array.
        /// </summary>
        private readonly IDeviceFunction[][] m_ManagerFunctions;

        private readonly DmxOutputUniverseSpecs m_Specification;

        private readonly Dictionary<DmxOutputUniverseSpec, DmxOutputUniverse> m_Universes =
          new Dictionary<DmxOutputUniverseSpec, DmxOutputUniverse>();

        /// <summary>
        /// Set to 0 or 1 through Interlocked. Because the read and the reset happen in one step, a
        /// change raised after the reset is kept for the next call.
        /// </summary>
        private int m_ChannelGroupsChanged;

        private readonly IDmxRenderer m_Renderer;
        #endregion
        #region Constructor
        public DmxRendererConfigUpdater(
          IDmxRenderer renderer,
          DmxOutputUniverseSpecs specification,
          IList<ChannelSpecToUniverseAddressConverter> channelToUniverseMappers)
        {
            var mappers = new List<ChannelSpecToUniverseAddressConverter>(channelToUniverseMappers.Count);
            // A set, so a group manager shared by several mappers is subscribed to only once.
            var groupManagers = new HashSet<ChannelGroupSpecsManager>();
            foreach (var mapper in channelToUniverseMappers)
            {
                mappers.Add(mapper);
                groupManagers.Add(mapper.ChannelManager.GroupsManager);
            }

            m_Renderer = renderer;
            m_Specification = specification;
            m_ChannelToUniverseMappers = mappers.ToArray();
            m_ManagerFunctions = new IDeviceFunction[mappers.Count][];

            m_Specification.MappingChanged += UniverseSpecs_MappingChanged;
            m_Specification.UniverseChanged += UniverseSpecs_UniverseChanged;
            foreach (var groupManager in groupManagers)
            {
                groupManager.GroupCreated += ChannelGroupsManager_GroupCreated;
                groupManager.GroupDeleted += ChannelGroupsManager_GroupDeleted;
                groupManager.GroupChannelsChanged += ChannelGroupsManager_GroupChannelsChanged;
            }
        }
        #endregion

        #region Public Members
        public IDmxRenderer Renderer
        {
            get { return m_Renderer; }
        }
        #endregion

        #region IEngineModuleConfigUpdater Members
        public void LockConfiguration()
        {
            m_Specification.Lock();
        }

        public void UnlockConfiguration()
        {
            m_Specification.Unlock();
        }

        public void UpdateEntities()
        {
            // Read once per call; any group change refreshes every existing universe.
            bool groupsChanged = CheckAndResetGroupsChanged();
            bool funcsChanged = false;
            for (int i = 0; i < m_ChannelToUniverseMappers.Length; i++)
            {
                IDeviceFunction[] funcs = m_ChannelToUniverseMappers[i].ChannelManager.GetChannels();
                if (funcs != m_ManagerFunctions[i])
                {
                    m_ManagerFunctions[i] = funcs;
                    funcsChanged = true;
                }
            }

            var spec = m_Specification.AsHashSet();
            Dictionary<IDeviceFunction, int>[] addrLookup = null;
            
            foreach (var specItem in spec)
            {
                bool needUpdate;
                DmxOutputUniverse universe;

                if (m_Universes.TryGetValue(specItem, out universe))
                {
                    // An existing universe is refreshed when any mapper's functions or any group
                    // changed, or when an event flagged this spec.
                    needUpdate = funcsChanged || groupsChanged || m_UniversesToUpdate.Contains(specItem);
                }
                else
                {
                    universe = Renderer.CreateUniverse(specItem.Id, specItem.Length);
                    m_Universes[specItem] = universe;
                    needUpdate = true;
                }

                if (needUpdate)
                {
                    universe.Length = specItem.Length;

                    // Built lazily, at most once per call, and shared by every universe refreshed
                    // in this call; a call that refreshes nothing skips it.
                    if (addrLookup == null)
                    {
                        int managersCount = m_ChannelToUniverseMappers.Length;
                        addrLookup = new Dictionary<IDeviceFunction, int>[managersCount];
                        for (int i = 0; i < managersCount; i++)
                        {
                            addrLookup[i] = CreateAddressLookup(
                              m_ManagerFunctions[i],
                              m_ChannelToUniverseMappers[i].FunctionClass,
                              m_ChannelToUniverseMappers[i].ChannelManager.GroupsManager.Groups);
                        }
                    }

                    for (int i = 0; i < m_ChannelToUniverseMappers.Length; i++)
                    {
                        m_ChannelToUniverseMappers[i].MapChannels(addrLookup[i], specItem, universe);
                    }
                }
            }

            // Loops over a copy of the keys because obsolete entries are removed inside the loop.
            // Each obsolete universe is unmapped from both conversion updaters before it is
            // deleted.
            var obsoleteUniverses = new List<DmxOutputUniverseSpec>(m_Universes.Keys);
            foreach (var obsolete in obsoleteUniverses)
            {
                if (!spec.Contains(obsolete))
                {
                    Renderer.ColorConversionUpdater.UnmapChannels(m_Universes[obsolete]);
                    Renderer.RgbwConversionUpdater.UnmapChannels(m_Universes[obsolete]);
                    Renderer.DeleteUniverse(m_Universes[obsolete]);
                    m_Universes.Remove(obsolete);
                }
            }

            // Cleared after every spec has been handled, which also drops flags for specs no
            // longer present.
            m_UniversesToUpdate.Clear();
        }

        public void UpdateReferences()
        {
        }
        #endregion

        #region Other Members
        public DmxOutputUniverse GetUniverse(DmxOutputUniverseSpec spec)
        {
            DmxOutputUniverse res;
            // Returns null for a null spec or for a spec with no universe yet, for example before
            // the first UpdateEntities.
            return spec != null && m_Universes.TryGetValue(spec, out res) ? res : null;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Maps each function to its index in the array, keeping only functions found in some group
        /// of the given class. For functions [f0, f1, f2] with matching groups holding f2 and f0,
        /// the result is {f0: 0, f2: 2}, and f1 gets no address.
        /// </summary>
        private static Dictionary<IDeviceFunction, int> CreateAddressLookup(
          IDeviceFunction[] functions,
          IDeviceFunctionClass functionClass,
          IEnumerable<ChannelGroupSpec> groups)
        {
            HashSet<IDeviceFunction> managerFuncs = new HashSet<IDeviceFunction>();
            foreach (var group in groups)
            {
                // Groups of any other class are ignored, even when they contain the same
                // functions.
                if (group.FunctionClass == functionClass)
                {
                    managerFuncs.UnionWith(group.Items);
                }
            }
            var addrLookup = new Dictionary<IDeviceFunction, int>(functions.Length);
            for (int i = 0; i < functions.Length; i++)
            {
                IDeviceFunction funcKey = functions[i];

                if (managerFuncs.Contains(funcKey))
                {
                    addrLookup[funcKey] = i;
                }
            }

            return addrLookup;
        }

        private void UniverseSpecs_MappingChanged(object sender, DmxMappingEventArgs e)
        {
            m_UniversesToUpdate.Add(e.Universe);
        }

        private void UniverseSpecs_UniverseChanged(object sender, ValueEventArgs<DmxOutputUniverseSpec> e)
        {
            m_UniversesToUpdate.Add(e.Value);
        }

        private void ChannelGroupsManager_GroupCreated(object sender, ChannelGroupEventArgs e)
        {
            Interlocked.Exchange(ref m_ChannelGroupsChanged, 1);
        }

        private void ChannelGroupsManager_GroupDeleted(object sender, ChannelGroupEventArgs e)
        {
            Interlocked.Exchange(ref m_ChannelGroupsChanged, 1);
        }

        private void ChannelGroupsManager_GroupChannelsChanged(object sender, ChannelGroupEventArgs e)
        {
            Interlocked.Exchange(ref m_ChannelGroupsChanged, 1);
        }

        private bool CheckAndResetGroupsChanged()
        {
            return Interlocked.Exchange(ref m_ChannelGroupsChanged, 0) == 1;
        }
        #endregion
    }
}
