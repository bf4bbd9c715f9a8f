/*
 * Applies pending module configuration in four phases, each finished for every registered updater
 * before the next starts: lock, update entities, update references, unlock. EngineCore calls
 * Update before each stage state is computed.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Core
{
    public sealed class ModuleConfigUpdateCoordinator
    {
        #region Private data
        
        private readonly List<IEngineModuleConfigUpdater> updaters = new List<IEngineModuleConfigUpdater>();

        #endregion

        #region Construction

        public ModuleConfigUpdateCoordinator()
        {
        }

        #endregion

        #region Public interface

        public void Register(IEngineModuleConfigUpdater updater)
        {
            // No duplicate check: an updater registered twice runs every phase twice.
            updaters.Add(updater);
        }

        public void Update()
        {
            for (int i = 0; i < updaters.Count; i++)
            {
                updaters[i].LockConfiguration();
            }

            for (int i = 0; i < updaters.Count; i++)
            {
                updaters[i].UpdateEntities();
            }

            for (int i = 0; i < updaters.Count; i++)
            {
                updaters[i].UpdateReferences();
            }

            for (int i = 0; i < updaters.Count; i++)
            {
                updaters[i].UnlockConfiguration();
            }
        }

        #endregion
   }
}
