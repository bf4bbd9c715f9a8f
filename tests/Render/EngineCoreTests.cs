using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Core;
using Xunit;
using ISystemModel = Torverex.Devices.Contracts.Internal.Configuration.ISystemModel;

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

        /// <summary>The configuration as the core gives it: only the engine frame rate is set.</summary>
        public class EngineSettings : DispatchProxy
        {
            public static byte Fps;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "get_EngineFps")
                {
                    return Fps;
                }
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        private sealed class TemporaryPaths : IPathHelper
        {
            public TemporaryPaths(string root) { CommonRootDirectory = SettingsRootDirectory = DataRootDirectory = root; }
            public string CommonRootDirectory { get; }
            public string SettingsRootDirectory { get; }
            public string DataRootDirectory { get; }
            public string GetPath(RootPathKind root, VersionedPath versionedPath, params string[] pathNodes) { return Path.Combine(new[] { CommonRootDirectory, root.ToString() }.Concat(pathNodes).ToArray()); }
            public string[] GetAllVersionedPaths(RootPathKind root, params string[] pathNodes) { return new[] { GetPath(root, VersionedPath.None, pathNodes) }; }
            public void UpdateSettingsFile(params string[] pathNodes) { }
            public void ClearFolder(string folderName) { }
        }

        /// <summary>The container as the core builds it, with the render engine's module.</summary>
        private static IContainer BuildContainer(byte fps, ISystemModel model, string root = null)
        {
            EngineSettings.Fps = fps;
            var builder = new ContainerBuilder();
            builder.RegisterModule(new OldRenderEngineModule());
            builder.RegisterInstance(DispatchProxy.Create<ISympholightConfigurationInternal, EngineSettings>()).As<ISympholightConfigurationInternal>();
            builder.RegisterInstance(model).As<ISystemModel>();
            builder.RegisterInstance(new TemporaryPaths(root ?? Path.Combine(Path.GetTempPath(), "render-" + Guid.NewGuid().ToString("N")))).As<IPathHelper>();
            return builder.Build();
        }

        [Fact]
        public void EngineFromTheModuleRunsAtTheConfiguredFrameRateAndStopsCleanly()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                using (var container = BuildContainer(30, new SystemModel()))
                {
                    var engine = (EngineCore)container.Resolve<IEngineCoreInternal>();
                    Assert.Same(engine, container.Resolve<IEngineCoreInternal>());
                    Assert.Equal(1000000 / 30, engine.UpdateInterval);
                    var module = new CountingModule();
                    engine.RegisterEngineModule(module);

                    engine.Start();
                    try
                    {
                        Assert.Equal(EngineState.Running, engine.State);
                        Thread.Sleep(500);
                        var watch = Stopwatch.StartNew();
                        int early = Volatile.Read(ref module.Dispatched);
                        Thread.Sleep(1000);
                        int late = Volatile.Read(ref module.Dispatched);
                        double seconds = watch.Elapsed.TotalSeconds;
                        // The ten states queued at start go out at once; after that one frame per
                        // interval: about 30 a second, never more (a loaded machine may give fewer).
                        Assert.InRange((late - early) / seconds, 10, 45);
                    }
                    finally
                    {
                        engine.Stop();
                    }

                    Assert.Equal(EngineState.Halted, engine.State);
                    Assert.Equal(1, module.Initialized);
                    Assert.Equal(1, module.Deinitialized);
                    Assert.True(module.Updated >= module.Dispatched);
                    Assert.Equal(module.Rendered, module.Dispatched);
                    int dispatched = module.Dispatched;
                    Thread.Sleep(200);
                    Assert.Equal(dispatched, module.Dispatched);
                }
            }
            finally
            {
                IoC.Dispose();
            }
        }

        private sealed class SignallingTask : ITask
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();

            public void Run() { Ran.Set(); }
        }

        [Fact]
        public void EngineStoppedAndStartedAgainRunsTheTasksOfItsPool()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                using (var container = BuildContainer(30, new SystemModel()))
                {
                    var engine = (EngineCore)container.Resolve<IEngineCoreInternal>();
                    engine.Start();
                    engine.Stop();
                    engine.Start();
                    try
                    {
                        var task = new SignallingTask();
                        engine.Pool.CreateTask(task, null);
                        Assert.True(task.Ran.Wait(TimeSpan.FromSeconds(5)));
                    }
                    finally
                    {
                        engine.Stop();
                    }
                }
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Theory]
        [InlineData(0, 1000000 / 60)]
        [InlineData(25, 1000000 / 25)]
        [InlineData(120, 1000000 / 60)]
        public void ModuleTakesTheFrameRateFromTheConfigurationCappedAtSixty(byte fps, long interval)
        {
            RenderTestSupport.Bootstrap();
            try
            {
                using (var container = BuildContainer(fps, new SystemModel()))
                {
                    Assert.Equal(interval, container.Resolve<IEngineCoreInternal>().UpdateInterval);
                }
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void FixtureRegistrationFromTheModuleRegistersTheDaliAndBuiltInTypes()
        {
            // The device types take their factories from the container, as in the core.
            RenderTestSupport.Bootstrap();
            var model = new SystemModel();
            try
            {
                using (var container = BuildContainer(30, model))
                {
                    container.Resolve<IFixtureDeviceTypeRegistration>().RegisterFixtureDeviceTypes(true);
                }
            }
            finally
            {
                IoC.Dispose();
            }

            Assert.Contains(DaliBallastType.DaliBallast, model.FixtureDeviceTypes);
            Assert.Contains(DaliOsmInputTypes.DaliPir, model.FixtureDeviceTypes);
            Assert.Contains(DaliStdInputTypes.DaliStdInputPushButton, model.FixtureDeviceTypes);
            // No library file under the paths: the two built-in Dot XLQ types are read anyway.
            Assert.Contains(model.FixtureDeviceTypes, t => t.Name == "Dot XLQ RGBW");
            Assert.Equal(12, model.FixtureDeviceTypes.Count);
            Assert.All(model.FixtureDeviceTypes, Assert.NotNull);
        }

        [Fact]
        public void FixtureLibraryWrittenWithoutWhitespaceLoadsEveryFixtureAndTile()
        {
            // The library as one line: Fixtures of two manufacturers, then a horizontal 2x2 tile
            // of the first dimmer.
            var root = Path.Combine(Path.GetTempPath(), "render-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "CommonData"));
            const string dimmer = "<Fixture DimWidth=\"10\" DimHeight=\"10\" DimDepth=\"1\" Name=\"{0}\" NameShort=\"{1}\" AllocateDmxChannels=\"1\"><ChannelIntensity Name=\"Intensity\" DmxByte0=\"1\" DmxByte1=\"0\"/></Fixture>";
            const string patch = "&lt;FixturePatch Width=&quot;2&quot; Height=&quot;2&quot; Snake=&quot;0&quot; Orientation=&quot;horizontal&quot; MirrorX=&quot;0&quot; MirrorY=&quot;0&quot; HeadChannels=&quot;0&quot; TailChannels=&quot;0&quot; CustomOffset=&quot;0&quot;/&gt;";
            File.WriteAllText(Path.Combine(root, "CommonData", "FixtureLibrary.xml"),
                "<Document TypeVersion=\"2\"><Library><Fixtures>" +
                "<Manufacturer Name=\"Acme\">" + string.Format(dimmer, "Dimmer A", "DA") + string.Format(dimmer, "Dimmer B", "DB") + "</Manufacturer>" +
                "<Manufacturer Name=\"Bolt\">" + string.Format(dimmer, "Dimmer C", "DC") + "</Manufacturer>" +
                "</Fixtures><Tiles><Manufacturer Name=\"Acme\"><Tile DimWidth=\"20\" DimHeight=\"20\" DimDepth=\"1\" BaseFixture=\"DA\" Name=\"Strip\" Fixture=\"" + patch + "\"/></Manufacturer></Tiles>" +
                "</Library></Document>");
            RenderTestSupport.Bootstrap();
            var model = new SystemModel();
            try
            {
                using (var container = BuildContainer(30, model, root))
                {
                    container.Resolve<IFixtureDeviceTypeRegistration>().RegisterFixtureDeviceTypes(true);
                }

                foreach (string name in new[] { "Dimmer A", "Dimmer B", "Dimmer C", "Strip" })
                {
                    Assert.Contains(model.FixtureDeviceTypes, t => t.Name == name);
                }
                // Patched row by row: the second cell of the first row takes the second address.
                var cells = model.Create(model.FixtureDeviceTypes.Single(t => t.Name == "Strip"), Guid.NewGuid()).FindSoleInterface(DmxSlaveBusInterface.Type).Functions;
                var cell = cells.Single(f => f.Descriptor.Mapping2D.PosX == 1 && f.Descriptor.Mapping2D.PosY == 0);
                Assert.Equal(1u, ((DmxFunctionAddressDescriptor)cell.Descriptor.AddressDescriptor).Offset);
            }
            finally
            {
                IoC.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
