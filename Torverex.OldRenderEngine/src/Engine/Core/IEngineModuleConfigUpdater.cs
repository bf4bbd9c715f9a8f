/*
 * Operations for updating an engine module's configuration: locking, unlocking, and entity and
 * reference updates.
 */
namespace Torverex.OldRenderEngine.Engine.Core
{
    public interface IEngineModuleConfigUpdater
    {
        void LockConfiguration();

        void UnlockConfiguration();

        void UpdateEntities();

        void UpdateReferences();
    }
}
