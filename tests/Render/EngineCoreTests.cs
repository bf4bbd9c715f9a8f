using System.Threading;
using Torverex.Base;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Core;
using Xunit;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class EngineCoreTests
    {
        private sealed class CountingModule : EngineModule
        {
            public int Initialized, Deinitialized, Updated, Rendered, Dispatched;

            public CountingModule() : base("counting") { }

            public override void Initialize() { Interlocked.Increment(ref Initialized); }
            public override void Deinitialize() { Interlocked.Increment(ref Deinitialized); }
            public override void UpdateStage(IStageState state) { Assert.NotNull(state.FindDetail(Key)); Interlocked.Increment(ref Updated); }
            public override void RenderOutput(IStageState state) { Interlocked.Increment(ref Rendered); }
            public override void DispatchOutput(long outputTime, IStageState state) { Interlocked.Increment(ref Dispatched); }
            public override IStageStateDetail CreateStageStateDetail() { return new Detail(); }
            public override void BeginStateDetailInit() { }
            public override void InitStageStateDetail(IStageState state) { }
            public override void EndStateDetailInit() { }

            public static readonly object Key = new object();

            private sealed class Detail : StageStateDetail
            {
                public Detail() : base(CountingModule.Key) { }
            }
        }

        [Fact]
        public void EngineRunsModulesAtFrameRateAndStopsCleanly()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var engine = new EngineCore();
                var module = new CountingModule();
                engine.RegisterEngineModule(module);
                engine.UpdateInterval = 1000000 / 30;

                engine.Start();
                Assert.Equal(EngineState.Running, engine.State);
                Thread.Sleep(500);
                int early = module.Dispatched;
                Thread.Sleep(1000);
                int late = module.Dispatched;
                engine.Stop();

                Assert.Equal(EngineState.Halted, engine.State);
                Assert.Equal(1, module.Initialized);
                Assert.Equal(1, module.Deinitialized);
                // The ten states queued at start go out at once; after that one frame per interval:
                // 30 over one second.
                Assert.InRange(late - early, 20, 40);
                Assert.True(module.Updated >= module.Dispatched);
                Assert.Equal(module.Rendered, module.Dispatched);
                int dispatched = module.Dispatched;
                Thread.Sleep(200);
                Assert.Equal(dispatched, module.Dispatched);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
