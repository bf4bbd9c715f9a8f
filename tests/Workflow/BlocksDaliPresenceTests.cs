using System;
using System.Reflection;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Dali;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Tests.Devices;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The DALI presence block of a running workflow, targeting a PIR of the show on a line of the
    /// core's DALI manager: a motion signal of the sensor starts the presence, which ends after the
    /// presence duration; an occupancy event of a DALI-2 occupancy sensor instance starts it too.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDaliPresenceTests : IDisposable
    {
        /// <summary>A DALI device as the DALI interface reports it: its type and its address on the line.</summary>
        public class LiveDaliDeviceStandIn : DispatchProxy
        {
            public Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType Type;
            public DaliDeviceAddress Address;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_Type": return Type;
                    case "get_Identifier":
                    case "get_RealDeviceAddress": return Address;
                }
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private readonly ExternalDaliManager _daliManager;
        private readonly DaliLineEngine _engine;
        private readonly ISystemDevice _device;
        private readonly WorkflowTestHost _host;

        public BlocksDaliPresenceTests()
        {
            var model = new SystemModel();
            model.RegisterBusType(DaliLineBus.Type);
            var bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            var pirType = new SystemDeviceType("DaliPirTest", null, "Device", null, null, false, new IAttributeDescriptorBase[0]);
            model.RegisterEndpointDeviceType(pirType);
            _device = model.Create(pirType, Guid.NewGuid());

            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            _daliManager = new ExternalDaliManager(model, new LayoutModel(), DevicesManagerTests.DefaultProxy.Create<IDaliInterfaceRepository>(),
                devicesManager, new ChannelGroupSpecsManager(), null, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), null, null);
            _daliManager.AddDaliLine(bus, true);
            _engine = (DaliLineEngine)_daliManager.GetDaliLine(bus.ID).LineEngine;

            // The show's devices: the PIR, whose live device sits at short address 3 of the line.
            var pir = DispatchProxy.Create<ILiveDaliDevice, LiveDaliDeviceStandIn>();
            ((LiveDaliDeviceStandIn)(object)pir).Type = DaliOsmInputTypes.DaliPir;
            ((LiveDaliDeviceStandIn)(object)pir).Address = new DaliDeviceAddress(_engine.Id, DaliProtocolType.SyrovioInput, 3);
            var manager = DispatchProxy.Create<IDevicesManager, BlocksSymplTraceTests.DevicesStandIn>();
            var managed = DispatchProxy.Create<IManagedInterface, BlocksSymplTraceTests.DevicesStandIn>();
            foreach (var proxy in new object[] { manager, managed })
            {
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).SystemDevice = _device;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).LiveDevice = pir;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).Managed = managed;
            }

            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new DaliPresenceDesignTimeBlockFactory(manager, observer, new[] { pirType }, design, new InlineTarget()),
                 new DaliPresenceRuntimeBlockFactory(manager, design, _daliManager)),
                (ToggleDesignTimeBlockFactory.Instance, ToggleRuntimeBlockFactory.Instance)
            });
        }

        public void Dispose()
        {
            _host.Stop();
            _daliManager.Dispose();
            _host.Dispose();
        }

        [Fact]
        public void MotionOfThePirStartsThePresenceWhichEndsAfterItsDurationAndOccupancyStartsItAgain()
        {
            var presence = _host.Create(DaliPresenceBlock.Type, _device.ID.ToString());
            presence.GetProperty(DaliPresenceBlock.RetriggerInterval).Value = 0.3;
            var started = _host.Create(ToggleBlock.Type);
            var ended = _host.Create(ToggleBlock.Type);
            presence.GetPort(DaliPresenceBlock.MotionStart).Connect(started.GetPort(ToggleBlock.TriggerPort));
            presence.GetPort(DaliPresenceBlock.MotionEnd).Connect(ended.GetPort(ToggleBlock.TriggerPort));
            WaitFor(() => _host.Runtime.FindBlock(ended.Id)?.GetPortById(ToggleBlock.TriggerPort.Identifier)?.Connections.Count > 0);

            // The PIR reports motion (the OSM motion value).
            _engine.TriggerDeviceInputSignalEvent(new DaliOsmInputSignalEventArgs(DaliOsmInputSignalEventArgs.InputSignalType.MotionDetector, _engine.Id,
                _device.ID, 3, 1, (uint)DaliOsmInputSignalEventArgs.MotionValueType.Motion, 0, 0xFFFF, 16));
            WaitFor(() => Equals(_host.RuntimeValue(started, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(started, ToggleBlock.StatePort.Identifier));
            Assert.Equal(true, _host.RuntimeValue(presence, DaliPresenceBlock.IsPresence.Identifier));

            // Without further motion the presence ends after its duration.
            WaitFor(() => Equals(_host.RuntimeValue(ended, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(ended, ToggleBlock.StatePort.Identifier));
            Assert.Equal(false, _host.RuntimeValue(presence, DaliPresenceBlock.IsPresence.Identifier));

            // A DALI-2 occupancy sensor instance (instance type 3) of the same target reports movement.
            _engine.TriggerDeviceInputSignalEvent(new DaliStdInputSignalEventArgs(_engine.Id, _device.ID, 3, 0,
                (byte)DaliInputInstanceType.OccupancySensor, 0b011, 0, 0, 0, 0));
            WaitFor(() => Equals(_host.RuntimeValue(started, ToggleBlock.StatePort.Identifier), false));
            Assert.Equal(false, _host.RuntimeValue(started, ToggleBlock.StatePort.Identifier));
        }
    }
}
