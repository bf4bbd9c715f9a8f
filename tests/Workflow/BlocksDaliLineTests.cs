using System;
using System.Reflection;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Tests.Devices;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The DALI push-button line block of a running workflow, on a line of the core's DALI manager:
    /// an input event frame of a DALI-2 push button on the line fires the block's event.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDaliLineTests : IDisposable
    {
        private const byte InputShortAddress = 5;

        private readonly ExternalDaliManager _daliManager;
        private readonly IBus _bus;
        private readonly WorkflowTestHost _host;

        public BlocksDaliLineTests()
        {
            var model = new SystemModel();
            model.RegisterBusType(DaliLineBus.Type);
            _bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            _bus.SetAttributeValue(DaliLineBus.AttributeLineInputType, DaliLineInputType.DaliInput);

            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            _daliManager = new ExternalDaliManager(model, new LayoutModel(), DevicesManagerTests.DefaultProxy.Create<IDaliInterfaceRepository>(),
                devicesManager, new ChannelGroupSpecsManager(), null, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), null, null);

            _host = new WorkflowTestHost(design => new (SympholightCore.Workflow.Model.DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new DaliLineInputPushButtonDesignTimeBlockFactory(design, _daliManager), new DaliLineInputPushButtonRuntimeBlockFactory(design, _daliManager)),
                (ToggleDesignTimeBlockFactory.Instance, ToggleRuntimeBlockFactory.Instance)
            });

            // The line of the show's DALI bus, with its engine running and a DALI-2 input device that the engine knows.
            _daliManager.AddDaliLine(_bus, true);
            var engine = (DaliLineEngine)_daliManager.GetDaliLine(_bus.ID).LineEngine;
            engine.Devices.AddDevice(new Torverex.Dali.DaliDevice(DaliProtocolType.DaliInput, InputShortAddress, 0x000123, engine.Id, DaliDeviceState.Online, false, false, DaliDeviceType.StdInputPushButton));
        }

        public void Dispose()
        {
            _host.Stop();
            _daliManager.Dispose();
            _host.Dispose();
        }

        /// <summary>An IEC 62386-103 event message of instance type 1 (push button) from the input device, as the line receives it.</summary>
        private void ReceiveButtonEvent(ushort eventInfo)
        {
            var engine = (DaliLineEngine)_daliManager.GetDaliLine(_bus.ID).LineEngine;
            var frame = new DaliCommandFrame((byte)(eventInfo & 0xFF), (byte)((1 << 2) | ((eventInfo >> 8) & 0x03)), InputShortAddress << 1, 24,
                0, false, CommandPriority.Priority1, BusReflectionState.Bus, 0, engine.LineNo, SignalDirection.ToEngine);
            engine.OnDaliCommandFrameReceived(this, new ValueEventArgs<IDaliCommandFrame>(frame));
        }

        [Fact]
        public void ShortPressOfAButtonOnTheLineFiresTheBlocksShortPressEvent()
        {
            var button = _host.Create(DaliLineInputPushButtonBlock.Type, _bus.ID.ToString());
            var toggle = _host.Create(ToggleBlock.Type);
            button.GetPort(DaliLineInputPushButtonBlock.ShortPressEventOut).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            WaitFor(() => _host.Runtime.FindBlock(toggle.Id)?.GetPortById(ToggleBlock.TriggerPort.Identifier)?.Connections.Count > 0);
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            // A long-press start is no short press; the short press (event information 2) toggles.
            ReceiveButtonEvent(0b1001);
            ReceiveButtonEvent(0b0010);

            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
        }
    }
}
