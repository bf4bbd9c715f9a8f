using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Engine.Core
{
    /// <summary>
    /// A module of the rendering engine; the engine calls it once per frame on its update, render
    /// and output threads.
    /// </summary>
    public interface IEngineModule
    {
        /// <summary>
        /// The name of the module.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The engine the module is registered with, set on registration and cleared on
        /// unregistration.
        /// </summary>
        IEngineCoreInternal Engine { get; set; }

        void Initialize();

        void Deinitialize();

        void UpdateStage(IStageState state);

        void RenderOutput(IStageState state);

        void DispatchOutput(long outputTime, IStageState state);

        IStageStateDetail CreateStageStateDetail();

        void BeginStateDetailInit();

        void InitStageStateDetail(IStageState state);

        void EndStateDetailInit();
    }
}
