using System;
using System.Linq;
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
using Torverex.Dali.Engine;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.Tests.Dali;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The DALI generic and absolute input blocks of a running workflow, each targeting its DALI-2
    /// input instance of the show (instance 0 and 1 of the input at short address 5) on a line of
    /// the core's DALI manager whose engine drives the simulated line (the run begins at the line
    /// engine, behind the controller's licence gate): an event message that the input sends on the
    /// line reaches the block's ports. The line engine finds no DALI-2 inputs by itself, so the
    /// live instances (as the DALI interface reports them) stand in.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDaliInputInstanceTests : IDisposable
    {
        /// <summary>The show's devices: the managed instances.</summary>
        public class ShowDevicesStandIn : DispatchProxy
        {
            public IManagedInterface[] Devices;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "GetInterfaces":
                    case "GetAllDevicesInShow": return Devices;
                    case "GetEndpointDevices": return new IManagedDevice[0];
                    case "GetManagedDevice": return Devices.FirstOrDefault(d => ReferenceEquals(d.SystemDevice, args[0]));
                }
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private const byte ShortAddress = 5;

        private readonly ExternalDaliManager _daliManager;
        private readonly SimulatedDaliLine _line;
        private readonly ISystemDevice _generic;
        private readonly ISystemDevice _absolute;
        private readonly ISystemDevice _lightSensor;
        private readonly WorkflowTestHost _host;

        public BlocksDaliInputInstanceTests()
        {
            var model = new SystemModel();
            model.RegisterBusType(DaliLineBus.Type);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputDevice);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputGeneric);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputAbsolute);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputLightSensor);
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            _daliManager = new ExternalDaliManager(model, new LayoutModel(), DevicesManagerTests.DefaultProxy.Create<IDaliInterfaceRepository>(),
                devicesManager, new ChannelGroupSpecsManager(), null, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), null, null);
            var dali = new DaliShowTopologyObserver(model, _daliManager);
            dali.Activate();

            // The show is loaded: its DALI line, and on it the DALI-2 input with its generic and absolute instance.
            model.BeginUpdate(UpdateCallerType.LoadShowTopology);
            var bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            ISystemDevice OnLine(ISystemDeviceType type, byte instanceNo)
            {
                var device = model.Create(type, Guid.NewGuid());
                var input = device.FindSoleInterface(DaliLineInputBusInterface.Type);
                input.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, new DaliDeviceAddress(bus.ID, DaliProtocolType.DaliInput, ShortAddress, instanceNo));
                input.BusConnection = bus.GetRole(DaliLineBus.SlaveRole);
                return device;
            }
            OnLine(DaliStdInputTypes.DaliStdInputDevice, 255);
            _generic = OnLine(DaliStdInputTypes.DaliStdInputGeneric, 0);
            _absolute = OnLine(DaliStdInputTypes.DaliStdInputAbsolute, 1);
            _lightSensor = OnLine(DaliStdInputTypes.DaliStdInputLightSensor, 2);
            model.EndUpdate(UpdateCallerType.LoadShowTopology);
            dali.NotifyResynchronizeCompleted();

            _line = new SimulatedDaliLine((DaliLineEngine)_daliManager.GetDaliLine(bus.ID).LineEngine, TaskManageType.ScanDevices);
            _line.Start();

            var manager = DispatchProxy.Create<IDevicesManager, ShowDevicesStandIn>();
            ((ShowDevicesStandIn)(object)manager).Devices = new[]
            {
                Managed(_generic, DaliStdInputTypes.DaliStdInputGeneric, 0),
                Managed(_absolute, DaliStdInputTypes.DaliStdInputAbsolute, 1),
                Managed(_lightSensor, DaliStdInputTypes.DaliStdInputLightSensor, 2)
            };
            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new DaliGenericInputDesignTimeBlockFactory(manager, observer, new[] { DaliStdInputTypes.DaliStdInputGeneric }, design, new InlineTarget()),
                 new DaliGenericInputRuntimeBlockFactory(manager, design, _daliManager)),
                (new DaliAbsoluteInputDesignTimeBlockFactory(manager, observer, new[] { DaliStdInputTypes.DaliStdInputAbsolute }, design, new InlineTarget()),
                 new DaliAbsoluteInputRuntimeBlockFactory(manager, design, _daliManager)),
                (new DaliLightSensorDesignTimeBlockFactory(manager, observer, new[] { DaliStdInputTypes.DaliStdInputLightSensor }, design, new InlineTarget()),
                 new DaliLightSensorRuntimeBlockFactory(model, manager, design, _daliManager)),
                (ToggleDesignTimeBlockFactory.Instance, ToggleRuntimeBlockFactory.Instance)
            });
            Assert.True(SimulatedDaliLine.WaitUntil(() => _line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring, 20000));
        }

        public void Dispose()
        {
            _host.Stop();
            _line.Dispose();
            _daliManager.Dispose();
            _host.Dispose();
        }

        private IManagedInterface Managed(ISystemDevice device, ISystemDeviceType type, byte instanceNo)
        {
            var live = DispatchProxy.Create<ILiveDaliDevice, BlocksDaliPresenceTests.LiveDaliDeviceStandIn>();
            ((BlocksDaliPresenceTests.LiveDaliDeviceStandIn)(object)live).Type = type;
            ((BlocksDaliPresenceTests.LiveDaliDeviceStandIn)(object)live).Address = new DaliDeviceAddress(_line.Engine.Id, DaliProtocolType.DaliInput, ShortAddress, instanceNo);
            var managed = DispatchProxy.Create<IManagedInterface, BlocksSymplTraceTests.DevicesStandIn>();
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).SystemDevice = device;
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).LiveDevice = live;
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).Managed = managed;
            return managed;
        }

        private IDesignTimeBlock Create(IBlockType type, ISystemDevice instance)
        {
            var block = _host.Create(type, instance.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null);
            return block;
        }

        [Fact]
        public void EventOfTheGenericInstanceReachesTheGenericBlocksPorts()
        {
            var block = Create(DaliGenericInputBlock.Type, _generic);

            _line.InputDeviceSendsEvent(ShortAddress, (byte)DaliInputInstanceType.Generic, 0x2A);

            WaitFor(() => Equals(_host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier), 42.0));
            Assert.Equal(42.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier));
            Assert.Equal(0x2AL, _host.RuntimeValue(block, DaliGenericInputBlock.EventValueOut.Identifier));
            Assert.Equal(1023.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueMaxOut.Identifier));
        }

        [Fact]
        public void EventOfTheAbsoluteInstanceReachesTheAbsoluteBlocksPorts()
        {
            var block = Create(DaliAbsoluteInputBlock.Type, _absolute);

            _line.InputDeviceSendsEvent(ShortAddress, (byte)DaliInputInstanceType.AbsoluteInput, 500);

            WaitFor(() => Equals(_host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier), 500.0));
            Assert.Equal(500.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier));
            Assert.Equal(10L, _host.RuntimeValue(block, DaliGenericInputBlock.ResolutionOut.Identifier));
        }
        [Fact]
        public void OneEventOfTheGenericOrLightSensorInstanceFiresNewValueOnce()
        {
            foreach (var (type, instance, instanceType, newValue) in new[]
            {
                (DaliGenericInputBlock.Type, _generic, DaliInputInstanceType.Generic, DaliGenericInputBlock.NewValueEventOut),
                (DaliLightSensorBlock.Type, _lightSensor, DaliInputInstanceType.LightSensor, DaliLightSensorBlock.NewValueEventOut)
            })
            {
                var block = Create(type, instance);
                var toggle = _host.Create(ToggleBlock.Type);
                block.GetPort(newValue).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
                WaitFor(() => _host.Runtime.FindBlock(toggle.Id)?.GetPortById(ToggleBlock.TriggerPort.Identifier)?.Connections.Count > 0);

                _line.InputDeviceSendsEvent(ShortAddress, (byte)instanceType, 0x2A);

                // Fired twice, the toggle would flip back to off.
                WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true));
                System.Threading.Thread.Sleep(500);
                Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
            }
        }
    }
}
