using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.Scripting.Compatibility;
using Torverex.Tests.Dali;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The DALI group and ballast blocks of a running workflow, on a show's DALI line whose engine
    /// drives the simulated line (the run begins at the line engine, behind the controller's licence
    /// gate): two ballasts of the show on the line, both in one layout group.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDaliGroupTests : IDisposable
    {
        private const byte SceneLevel = 77;

        private readonly SystemModel _model;
        private readonly ExternalDaliManager _daliManager;
        private readonly DaliShowTopologyObserver _dali;
        private readonly IBus _bus;
        private SimulatedDaliLine _line;
        private readonly Guid _groupId = Guid.NewGuid();
        private readonly WorkflowTestHost _host;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "BlocksDaliGroupTests_" + Guid.NewGuid().ToString("N"));

        public BlocksDaliGroupTests()
        {
            var model = _model = new SystemModel();
            model.RegisterBusType(DaliLineBus.Type);
            model.RegisterFixtureDeviceType(DaliBallastType.DaliBallast);
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            var groups = new ChannelGroupSpecsManager();
            _daliManager = new ExternalDaliManager(model, new LayoutModel(), DevicesManagerTests.DefaultProxy.Create<IDaliInterfaceRepository>(),
                devicesManager, groups, null, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), null, null);
            _dali = new DaliShowTopologyObserver(model, _daliManager);
            _dali.Activate();

            // The show is loaded: its DALI line and two ballasts on it, both in one layout group.
            model.BeginUpdate(UpdateCallerType.LoadShowTopology);
            _bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            var ballasts = new List<ISystemDevice>();
            foreach (byte shortAddress in new byte[] { 3, 4 })
            {
                var ballast = model.Create(DaliBallastType.DaliBallast, Guid.NewGuid());
                var input = ballast.FindSoleInterface(DaliLineInputBusInterface.Type);
                input.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, new DaliDeviceAddress(_bus.ID, DaliProtocolType.DaliStandard, shortAddress, 255));
                input.BusConnection = _bus.GetRole(DaliLineBus.SlaveRole);
                ballasts.Add(ballast);
            }
            model.EndUpdate(UpdateCallerType.LoadShowTopology);
            var group = groups.CreateGroup2D(_groupId, "Group 1", DaliBallastFuncSpec.Class, false);
            group.Set(ballasts.SelectMany(b => b.FindSoleInterface(DaliLineInputBusInterface.Type).Functions).ToList(), new[] { new Vector2D(0, 0), new Vector2D(1, 0) });
            _dali.NotifyResynchronizeCompleted();

            StartLine();

            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new DaliGroupDesignTimeBlockFactory(new LayoutModel(), model, _daliManager, design, observer), new DaliGroupRuntimeBlockFactory(design, _daliManager)),
                (new DaliLineBallastDesignTimeBlockFactory(design, _daliManager), new DaliLineBallastRuntimeBlockFactory(design, _daliManager)),
                (MathDesignTimeBlockFactory.Instance, MathRuntimeBlockFactory.Instance)
            });
        }

        public void Dispose()
        {
            _host.Stop();
            _line.Dispose();
            _daliManager.Dispose();
            _host.Dispose();
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        /// <summary>The line's engine drives the simulated line with the two ballasts.</summary>
        private void StartLine()
        {
            _line = new SimulatedDaliLine((DaliLineEngine)_daliManager.GetDaliLine(_bus.ID).LineEngine, TaskManageType.ScanDevices);
            _line.Simulator.AddBallast(3, 0x100003);
            _line.Simulator.AddBallast(4, 0x100004);
            _line.Start();
            Assert.True(SimulatedDaliLine.WaitUntil(() => _line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring, 20000));
        }

        private Torverex.Dali.DaliDevice Ballast(byte shortAddress) => _line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, shortAddress);

        /// <summary>Scene 2 of both ballasts holds <see cref="SceneLevel"/>, as stored on the gear.</summary>
        private void StoreScene2()
        {
            var storeScene = new DaliTransaction(null, 1, null);
            storeScene.AddCommand(new Std1Dtr0(SceneLevel));
            storeScene.AddCommand(new Std1SetSceneLevelFromDtr0(DaliAddressType.Broadcast, 0, 2));
            _line.Engine.EnqueueTransaction(storeScene);
            Assert.True(SimulatedDaliLine.WaitUntil(() => storeScene.IsFinished, 10000));
        }

        private bool BothAt(byte level) => Ballast(3).ActualLevel.Value == level && Ballast(4).ActualLevel.Value == level;

        [Fact]
        public void GroupBlockSetsALevelSwitchesTheGroupOffAndOnAndRecallsAScene()
        {
            StoreScene2();
            var block = _host.Create(DaliGroupBlock.Type, _groupId.ToString());
            var level = DaliGeneric.ConvertArcPercentToByte(block.GetProperty(DaliGroupBlock.RefBallastDimmingCurve).Value, 50.0, false);

            SetInputProperty(block, DaliGroupBlock.ArcValueIn.Identifier, 50.0);
            Assert.True(SimulatedDaliLine.WaitUntil(() => BothAt(level), 15000));

            ((IDesignTimeEventInPort)block.GetPort(DaliGroupBlock.Off)).OnInputEventExecutionRequested();
            Assert.True(SimulatedDaliLine.WaitUntil(() => BothAt(0), 10000));

            // On recalls the last active level.
            ((IDesignTimeEventInPort)block.GetPort(DaliGroupBlock.On)).OnInputEventExecutionRequested();
            Assert.True(SimulatedDaliLine.WaitUntil(() => BothAt(level), 10000));

            // Scene 2, not scene 0, is recalled.
            SetInputProperty(block, DaliGroupBlock.SceneNumberIn.Identifier, 2L);
            Assert.True(SimulatedDaliLine.WaitUntil(() => BothAt(SceneLevel), 10000));
        }

        [Fact]
        public void BallastBlockSetsTheLevelAndSceneOfItsBallastOnly()
        {
            StoreScene2();
            var block = _host.Create(DaliLineBallastBlock.Type, _bus.ID.ToString());
            SetInputProperty(block, DaliLineBallastBlock.AddressTypeIn.Identifier, DaliBallastAddressType.Single);
            SetInputProperty(block, DaliLineBallastBlock.AddressIn.Identifier, 4L);
            var level = Value(block, DaliLineBallastBlock.ArcValueIn);
            var scene = Value(block, DaliLineBallastBlock.SceneNumberIn);

            level.Value = 50.0;
            var expected = DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, 50.0, false);
            Assert.True(SimulatedDaliLine.WaitUntil(() => Ballast(4).ActualLevel.Value == expected, 10000));

            scene.Value = 2.0;
            Assert.True(SimulatedDaliLine.WaitUntil(() => Ballast(4).ActualLevel.Value == SceneLevel, 10000));
            Assert.Equal(0, Ballast(3).ActualLevel.Value);
        }

        [Fact]
        public void BallastBlockOfALoadedShowSetsTheLevelAndSceneOfItsBallast()
        {
            var block = _host.Create(DaliLineBallastBlock.Type, _bus.ID.ToString());
            SetInputProperty(block, DaliLineBallastBlock.AddressTypeIn.Identifier, DaliBallastAddressType.Single);
            SetInputProperty(block, DaliLineBallastBlock.AddressIn.Identifier, 4L);
            var levelFeed = Value(block, DaliLineBallastBlock.ArcValueIn).Owner.Id;
            var sceneFeed = Value(block, DaliLineBallastBlock.SceneNumberIn).Owner.Id;

            // The show is saved and loaded again as the console loads it: the workflow reader builds
            // the block, the DALI observer makes the line when the show's topology is loaded.
            var shows = CoreDevices.ShowTopologyLoadTests.CreateManager(_root, out _, _model);
            shows.RegisterModel(_host.Design);
            shows.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelWriter(_model));
            shows.RegisterModelWriter(new PersistentModelWriter(_host.Design));
            shows.RegisterModelReader(new PersistentModelReader(_host.Design));
            shows.RegisterModelObserver(_dali);
            using var show = new MemoryStream();
            Assert.True(shows.SaveToStream(show, false, false));
            show.Position = 0;
            Assert.Equal(LoadShowResult.Success, shows.LoadFromStream(show, false, false, Path.Combine(_root, "ballast.lprj")));
            _line.Dispose();
            StartLine();
            StoreScene2();

            InputProperty<double>(_host.Design.FindBlockByBlockId(levelFeed), "x0").Value = 50.0;
            var expected = DaliGeneric.ConvertArcPercentToByte(DaliBallastDimmingCurveType.Logarithmic, 50.0, false);
            Assert.True(SimulatedDaliLine.WaitUntil(() => Ballast(4).ActualLevel.Value == expected, 10000));

            InputProperty<double>(_host.Design.FindBlockByBlockId(sceneFeed), "x0").Value = 2.0;
            Assert.True(SimulatedDaliLine.WaitUntil(() => Ballast(4).ActualLevel.Value == SceneLevel, 10000));
        }

        /// <summary>A math block whose result feeds the block's input; its x0 sets the value.</summary>
        private IDesignTimeBlockProperty<double> Value(IDesignTimeBlock block, SympholightCore.Workflow.Model.Descriptors.PortDescriptor input)
        {
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var x0 = InputProperty<double>(math, "x0");
            math.GetPort(MathBlock.ResultOutPort).Connect(block.GetPort(input));
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById(input.Identifier)?.Connections.Count > 0);
            return x0;
        }
    }
}
