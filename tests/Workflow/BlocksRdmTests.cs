using System;
using System.Threading;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The RDM observer block joined as the console joins it: the RDM model and manager of 025 with
    /// one controller port on the stand-in RDM line, and the block observing any device.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksRdmTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly RdmModelManager _modelManager;
        private readonly SympholightRdmManager _manager;
        private readonly RdmStandInController _controller;
        private readonly RdmPortDevice _port;
        private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;
        private readonly Guid _tab;

        public BlocksRdmTests()
        {
            _modelManager = new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null));
            _manager = new SympholightRdmManager(_modelManager, new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>(), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.ISympholightConfigurationInternal>()));
            _controller = new RdmStandInController(Guid.NewGuid(), new RdmManager(_modelManager), new RdmStandInResponder(0x4A4C, 0x00000101));
            _controller.RdmManager.AddController(_controller);
            _port = new RdmPortDevice(new RdmStateContext(), _controller, 0, 1);
            _controller.Port = _port;
            _controller.AddPort(_port);
            _manager.AddPortDevice($"{_controller.Guid}-0", _port);

            var layoutModel = new LayoutModel();
            _blockUpdaterManager = new RdmObserverBlockUpdaterManager(null, _modelManager);
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(new RdmObserverDesignTimeBlockFactory(_blockUpdaterManager, _manager, layoutModel, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>()));
            _runtime.RegisterBlockFactory(new RdmObserverRuntimeBlockFactory(_blockUpdaterManager, layoutModel, _manager));
            _design.RegisterBlockFactory(ToggleDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(ToggleRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            _blockUpdaterManager.Dispose();
            _manager.Dispose();
            _port.Dispose();
            _controller.RdmManager.Dispose();
            Torverex.Base.IoC.Dispose();
        }

        private IDesignTimeBlock Create(IBlockType type)
        {
            return _design.CreateDesignTimeBlock(type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        private object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            var port = _runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort;
            return port?.CurrentValue;
        }

        private static void WaitFor(Func<bool> condition, int seconds = 5)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ADeviceDiscoveredOnTheLineFiresDeviceFound()
        {
            var observer = Create(RdmObserverBlock.Type);
            var toggle = Create(ToggleBlock.Type);
            observer.GetPort(RdmObserverBlock.DeviceFound).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            WaitFor(() => _runtime.FindBlock(toggle.Id)?.GetPortById(ToggleBlock.TriggerPort.Identifier)?.Connections.Count > 0);
            Assert.Equal(false, RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            // The port goes live and its discovery finds the stand-in fixture.
            Assert.True(_manager.ChangePortEnabledState(_controller.Guid, 0, true));

            WaitFor(() => Equals(RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true), 15);
            Assert.Equal(true, RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
        }
    }
}
