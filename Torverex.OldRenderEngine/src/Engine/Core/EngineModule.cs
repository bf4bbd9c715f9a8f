/*
 * Abstract base for engine modules that keeps a name given at construction and the engine
 * reference that EngineCore sets on registration and clears on unregistration, leaving every
 * lifecycle and per-frame hook to subclasses.
 */
using Torverex.Base;
using Torverex.Base.Threading;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Core
{
    public abstract class EngineModule : IEngineModule
    {
        private readonly string m_strName;
        private IEngineCoreInternal m_engine;

        #region Implementation of IEngineModule

        public abstract void Initialize();

        public abstract void Deinitialize();

        public abstract void UpdateStage(IStageState state);

        public abstract void RenderOutput(IStageState state);

        public abstract void DispatchOutput(long outputTime, IStageState state);

        public abstract IStageStateDetail CreateStageStateDetail();

        /// <summary>
        /// EngineCore calls this on every module, then InitStageStateDetail on every module, then
        /// EndStateDetailInit on every module even if an earlier call threw.
        /// </summary>
        public abstract void BeginStateDetailInit();

        public abstract void InitStageStateDetail(IStageState state);

        public abstract void EndStateDetailInit();

        protected EngineModule(string name)
        {
            m_strName = name;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public IEngineCoreInternal Engine
        {
            get { return m_engine; }
            set { m_engine = value; }
        }
        #endregion
    }
}
