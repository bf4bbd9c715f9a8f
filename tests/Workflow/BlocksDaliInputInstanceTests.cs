using System;
using System.Linq;
using System.Reflection;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Dali;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The DALI generic and absolute input blocks of a running workflow, each targeting its DALI-2
    /// input instance of the show (instance 0 and 1 of the input at short address 5) on a line of
    /// the core's DALI manager: an event of the instance on the line reaches the block's ports.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDaliInputInstanceTests : IDisposable
    {
        /// <summary>An input instance as the DALI interface reports it: its type and its address on the line.</summary>
        public class LiveInstanceStandIn : DispatchProxy
        {
            public ISystemDeviceType Type;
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

        private readonly ExternalDaliManager _daliManager;
        private readonly DaliLineEngine _engine;
        private readonly ISystemDevice _generic;
        private readonly ISystemDevice _absolute;
        private readonly WorkflowTestHost _host;

        public BlocksDaliInputInstanceTests()
        {
            var model = new SystemModel();
            model.RegisterBusType(DaliLineBus.Type);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputGeneric);
            model.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputAbsolute);
            var bus = model.Create(DaliLineBus.Type, Guid.NewGuid(), -1, "Line 1");
            _generic = model.Create(DaliStdInputTypes.DaliStdInputGeneric, Guid.NewGuid());
            _absolute = model.Create(DaliStdInputTypes.DaliStdInputAbsolute, Guid.NewGuid());

            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            _daliManager = new ExternalDaliManager(model, new LayoutModel(), DevicesManagerTests.DefaultProxy.Create<IDaliInterfaceRepository>(),
                devicesManager, new ChannelGroupSpecsManager(), null, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), null, null);
            _daliManager.AddDaliLine(bus, true);
            _engine = (DaliLineEngine)_daliManager.GetDaliLine(bus.ID).LineEngine;

            var manager = DispatchProxy.Create<IDevicesManager, ShowDevicesStandIn>();
            ((ShowDevicesStandIn)(object)manager).Devices = new[]
            {
                Managed(_generic, DaliStdInputTypes.DaliStdInputGeneric, 0),
                Managed(_absolute, DaliStdInputTypes.DaliStdInputAbsolute, 1)
            };
            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new DaliGenericInputDesignTimeBlockFactory(manager, observer, new[] { DaliStdInputTypes.DaliStdInputGeneric }, design, new InlineTarget()),
                 new DaliGenericInputRuntimeBlockFactory(manager, design, _daliManager)),
                (new DaliAbsoluteInputDesignTimeBlockFactory(manager, observer, new[] { DaliStdInputTypes.DaliStdInputAbsolute }, design, new InlineTarget()),
                 new DaliAbsoluteInputRuntimeBlockFactory(manager, design, _daliManager))
            });
        }

        public void Dispose()
        {
            _host.Stop();
            _daliManager.Dispose();
            _host.Dispose();
        }

        private IManagedInterface Managed(ISystemDevice device, ISystemDeviceType type, byte instanceNo)
        {
            var live = DispatchProxy.Create<ILiveDaliDevice, LiveInstanceStandIn>();
            ((LiveInstanceStandIn)(object)live).Type = type;
            ((LiveInstanceStandIn)(object)live).Address = new DaliDeviceAddress(_engine.Id, DaliProtocolType.DaliInput, 5, instanceNo);
            var managed = DispatchProxy.Create<IManagedInterface, BlocksSymplTraceTests.DevicesStandIn>();
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).SystemDevice = device;
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).LiveDevice = live;
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).Managed = managed;
            return managed;
        }

        /// <summary>An event of the instance on the line: its instance type, event information and value.</summary>
        private void InstanceEvent(ISystemDevice instance, byte instanceType, ushort eventValue, ulong value)
        {
            _engine.TriggerDeviceInputSignalEvent(new DaliStdInputSignalEventArgs(_engine.Id, instance.ID, 5, 255, instanceType, eventValue, value, 0, 1000, 10));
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

            InstanceEvent(_generic, (byte)DaliInputInstanceType.Generic, 0x2A, 250);

            WaitFor(() => Equals(_host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier), 250.0));
            Assert.Equal(250.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier));
            Assert.Equal(0x2AL, _host.RuntimeValue(block, DaliGenericInputBlock.EventValueOut.Identifier));
            Assert.Equal(1000.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueMaxOut.Identifier));
        }

        [Fact]
        public void EventOfTheAbsoluteInstanceReachesTheAbsoluteBlocksPorts()
        {
            var block = Create(DaliAbsoluteInputBlock.Type, _absolute);

            InstanceEvent(_absolute, (byte)DaliInputInstanceType.AbsoluteInput, 0x64, 500);

            WaitFor(() => Equals(_host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier), 500.0));
            Assert.Equal(500.0, _host.RuntimeValue(block, DaliGenericInputBlock.ValueOut.Identifier));
            Assert.Equal(10L, _host.RuntimeValue(block, DaliGenericInputBlock.ResolutionOut.Identifier));
        }
    }
}
