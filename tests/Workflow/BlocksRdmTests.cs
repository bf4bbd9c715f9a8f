using System;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The RDM observer and sender blocks joined as the console joins them: the RDM model and manager
    /// of 025 with one controller port on the stand-in RDM line, and the observer block observing any device.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksRdmTests : IDisposable
    {
        private readonly RdmModelManager _modelManager;
        private readonly SympholightRdmManager _manager;
        private readonly RdmStandInController _controller;
        private readonly RdmPortDevice _port;
        private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;
        private readonly WorkflowTestHost _host;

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
            _host = new WorkflowTestHost(
                (new RdmObserverDesignTimeBlockFactory(_blockUpdaterManager, _manager, layoutModel, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>()), new RdmObserverRuntimeBlockFactory(_blockUpdaterManager, layoutModel, _manager)),
                (new RdmSenderDesignTimeBlockFactory(_manager, new WorkflowShowTopologyObserver(new Torverex.Devices.Configuration.SystemModel(), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.ShowManagement.Persistence.IShowFileManager>()), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>()), new RdmSenderRuntimeBlockFactory(null, null)),
                (ToggleDesignTimeBlockFactory.Instance, ToggleRuntimeBlockFactory.Instance));
        }

        public void Dispose()
        {
            _host.Stop();
            _blockUpdaterManager.Dispose();
            _manager.Dispose();
            _port.Dispose();
            _controller.RdmManager.Dispose();
            _host.Dispose();
        }

        [Fact]
        public void ADeviceDiscoveredOnTheLineFiresDeviceFound()
        {
            var observer = _host.Create(RdmObserverBlock.Type);
            var toggle = _host.Create(ToggleBlock.Type);
            observer.GetPort(RdmObserverBlock.DeviceFound).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            WaitFor(() => _host.Runtime.FindBlock(toggle.Id)?.GetPortById(ToggleBlock.TriggerPort.Identifier)?.Connections.Count > 0);
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            // The port goes live and its discovery finds the stand-in fixture.
            Assert.True(_manager.ChangePortEnabledState(_controller.Guid, 0, true));

            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true), 15);
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
        }

        [Fact]
        public void ASecondSenderBlockAlsoOffersTheBroadcastDestination()
        {
            var first = _host.Create(RdmSenderBlock.Type);
            var second = _host.Create(RdmSenderBlock.Type);
            try
            {
                // Both are created with the default target, all controllers.
                Assert.Contains(RdmSenderBlock.BroadcastIdWrapper.ToString(), second.GetProperty(RdmSenderBlock.PropertyDestinationUid).AvailableValues);
            }
            finally
            {
                _host.Design.RemoveDesignTimeBlock(second);
                _host.Design.RemoveDesignTimeBlock(first);
            }
        }
    }
}
