using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Core;

namespace SympholightCore.ContentModel
{
    /// <summary>
    /// Holds the render engine while the show models change, so that no frame is rendered from a
    /// half loaded show. Registered as the first model observer, it pauses a running engine before
    /// any other observer touches its model and resumes it once every observer has resynchronized.
    /// </summary>
    public sealed class EngineShowLoadSynchronizer : IModelObserver
    {
        private readonly EngineCore _engine;
        /// <summary>
        /// True while this observer holds the engine paused, so only a pause made here is resumed
        /// here.
        /// </summary>
        private bool _pausedByLoad;

        public EngineShowLoadSynchronizer(IEngineCoreInternal engine)
        {
            _engine = engine as EngineCore;
        }

        #region IModelObserver Implementation
        public void BeforePrepareModelChange()
        {
            if (_engine != null && _engine.State == EngineState.Running)
            {
                _engine.Pause();
                _pausedByLoad = _engine.State == EngineState.Paused;
            }
        }

        public void PrepareModelChange()
        {
            // nothing to do...
        }

        public bool Resynchronize()
        {
            // nothing to resynchronize...
            return true;
        }

        public void NotifyResynchronizeCompleted()
        {
            if (_pausedByLoad)
            {
                _pausedByLoad = false;
                _engine.Resume();
            }
        }

        public bool PrepareSaveToStream()
        {
            // nothing to prepare...
            return true;
        }

        public void NotifySaveToStreamCompleted()
        {
            // nothing to do...
        }
        #endregion
    }
}
