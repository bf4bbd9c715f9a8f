using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The relay block of a running workflow, targeting a relay node of the show with three relays
    /// (the RelayValue attributes of its relay interface): each NO/NC event switches one relay of
    /// the node's relay interface. The node also has an RS-485 and an RS-232 port for the serial
    /// block.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksRelayTests : IDisposable
    {
        /// <summary>The node on the network.</summary>
        private sealed class StandInNode : LiveDevice<string>
        {
            public StandInNode(IDevicesManager owner) : base(owner, LiveDeviceType.ENet2Sympl) { Identifier = "relay-1"; }
            public override bool IsOnline => true;
            public override bool IsAvailable => true;
            public override bool IsDeviceNotificationEnabled { get; set; }
            public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
            public override void AssignSystemDevice(ISystemDevice systemDevice) { }
            public override void RemoveSystemDevice() { }
        }

        /// <summary>The relay interface of the node: records what it is told to switch.</summary>
        private sealed class StandInRelays : IRelayInterface
        {
            public StandInRelays(ISystemDevice device, ILiveDevice live) { Device = device; LiveInterface = live; }
            public ISystemDevice Device { get; }
            public ILiveDevice LiveInterface { get; }
            public int RelayCount => 3;
            public BlockingCollection<(uint Mask, uint State)> Switched { get; } = new BlockingCollection<(uint, uint)>();
            public uint GetHardwareRelayState() => 0;
            public void SetHardwareRelays(uint bitmask, uint state) => Switched.Add((bitmask, state));
        }

        /// <summary>The serial interface of the node: hands on what a test receives on one of its ports.</summary>
        private sealed class StandInSerial : ISerialInterface
        {
            public StandInSerial(ISystemDevice device, ILiveDevice live) { Device = device; LiveInterface = live; }
            public ISystemDevice Device { get; }
            public ILiveDevice LiveInterface { get; }
            public event EventHandler<SerialDataReceivedEventArgs> DataReceived;
            public bool IsAttached => DataReceived != null;
            public void Receive(int port, string text) => DataReceived?.Invoke(this, new SerialDataReceivedEventArgs(port, System.Text.Encoding.ASCII.GetBytes(text), null));
            public bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0, uint receiveWatermark = 0, uint maxQueueItems = 100) => true;
            public bool SendString(int port, string stringToSend, Torverex.Contracts.Internal.Data.StringEncoding encoding) => true;
        }

        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private readonly ISystemDevice _device;
        private readonly StandInRelays _relays;
        private readonly StandInSerial _serial;
        private readonly WorkflowTestHost _host;

        public BlocksRelayTests()
        {
            var type = new SystemDeviceType("Test", null, "RelayNode", null, null, false, new IAttributeDescriptorBase[0]);
            type.CreateBusInterface(RelayBusInterface.Type, RelayBusInterface.Type.Name, attributes: new AttributeDescriptorBase[]
            {
                RelayBusInterface.AttributeInitializeOnLoad,
                new BoolAttributeDescriptor("RelayValue0", Torverex.Devices.Description.AttributeDescriptions.Empty, false),
                new BoolAttributeDescriptor("RelayValue1", Torverex.Devices.Description.AttributeDescriptions.Empty, false),
                new BoolAttributeDescriptor("RelayValue2", Torverex.Devices.Description.AttributeDescriptions.Empty, false)
            });
            type.CreateBusInterface(SerialRs485MasterBusInterface.Type, SerialRs485MasterBusInterface.Type.Name);
            type.CreateBusInterface(SerialRs232BusInterface.Type, SerialRs232BusInterface.Type.Name);
            var model = new SystemModel();
            model.RegisterEndpointDeviceType(type);
            _device = model.Create(type, Guid.NewGuid());

            var manager = DispatchProxy.Create<IDevicesManager, BlocksSymplTraceTests.DevicesStandIn>();
            var managed = DispatchProxy.Create<IManagedInterface, BlocksSymplTraceTests.DevicesStandIn>();
            var node = new StandInNode(manager);
            foreach (var proxy in new object[] { manager, managed })
            {
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).SystemDevice = _device;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).LiveDevice = node;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).Managed = managed;
            }
            _relays = new StandInRelays(_device, node);
            var provider = new FunctionalInterfaceProvider();
            provider.RegisterFunctionalInterface(_relays);
            _serial = new StandInSerial(_device, node);
            provider.RegisterFunctionalInterface(_serial);

            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new RelayDesignTimeBlockFactory(manager, observer, new ISystemDeviceType[] { type }, design, new InlineTarget()),
                 new RelayRuntimeBlockFactory(manager, design, provider, DevicesManagerTests.DefaultProxy.Create<IFunctionalInterfaceRepository<IRelayInterface>>())),
                (new SerialPortDesignTimeBlockFactory(manager, observer, new ISystemDeviceType[] { type }, design, new InlineTarget()),
                 new SerialPortRuntimeBlockFactory(manager, design, provider, DevicesManagerTests.DefaultProxy.Create<IFunctionalInterfaceRepository<ISerialInterface>>()))
            });
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void NormallyOpenAndClosedEventsSwitchTheirRelayOfTheNode()
        {
            var block = _host.Create(RelayBlock.Type, _device.ID.ToString());
            // Two events per relay of the node.
            Assert.Equal(new[] { "Relay1NC", "Relay1NO", "Relay2NC", "Relay2NO", "Relay3NC", "Relay3NO" },
                block.Ports.Select(p => p.Identifier).Where(i => i.StartsWith("Relay", StringComparison.Ordinal)).ToArray());
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById("Relay3NC") != null);

            ((IDesignTimeEventInPort)block.Ports.First(p => p.Identifier == "Relay2NO")).OnInputEventExecutionRequested();
            Assert.True(_relays.Switched.TryTake(out var closed, 5000));
            Assert.Equal((0x2u, 0x2u), closed);

            ((IDesignTimeEventInPort)block.Ports.First(p => p.Identifier == "Relay3NC")).OnInputEventExecutionRequested();
            Assert.True(_relays.Switched.TryTake(out var opened, 5000));
            Assert.Equal((0x4u, 0u), opened);
        }

        [Fact]
        public void DataOnALaterSerialPortAfterAnEarlierPortSetIsRemovedDoesNotFail()
        {
            var block = _host.Create(SerialPortBlock.Type, _device.ID.ToString());
            var rs485In = SerialPortBlock.GetDataInportIdentifier(1, SerialRs485MasterBusInterface.Type.Name);
            Assert.NotNull(block.FindPortByIdentifier(SerialPortBlock.GetDataOutportIdentifier(2, SerialRs232BusInterface.Type.Name)));
            WaitFor(() => _serial.IsAttached && _host.Runtime.FindBlock(block.Id)?.GetPortById(rs485In) != null);

            // The first port set goes; the second one is now the block's only set.
            _host.Runtime.FindBlock(block.Id).RemovePort(rs485In);

            Assert.Null(Record.Exception(() => _serial.Receive(1, "ping")));
        }
    }
}
