using System.Collections.Concurrent;
using System.Reflection;
using SympholightCore.Modbus;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
using Torverex.Tests.Devices;
using Torverex.Tests.Workflow;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
    /// <summary>
    /// A show loaded while its Sympl Serial node is online: the devices manager reports the node's
    /// serial interface first and the Modbus endpoint after it; the endpoint still gets the node's
    /// RS-485 port and is polled through it.
    /// </summary>
    // The process holds one Modbus manager: disposing an ExternalModbusManager (BlocksModbusTests) disposes every device in it.
    [Collection("IoC")]
    public class ModbusShowLoadTests
    {
        private const byte BusId = 5;

        public class EventsStandIn : DispatchProxy
        {
            public EventHandler<ListChangedEventArgs<IManagedDevice>> EndpointDevicesChanged;
            public ISystemDevice Device;
            public BlockingCollection<byte[]> Sent = new BlockingCollection<byte[]>();
            public object Port;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "add_EndpointDevicesChanged": EndpointDevicesChanged += (EventHandler<ListChangedEventArgs<IManagedDevice>>)args[0]; return null;
                    case "get_Interfaces": return new[] { (ISerialInterface)Port };
                    case "get_Device": return Device;
                    case "SendData": Sent.Add((byte[])args[1]); return true;
                }
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        [Fact]
        public void EndpointReportedAfterItsOnlineNodeIsPolledThroughTheNodesRs485Port()
        {
            var model = new SystemModel();
            ISystemDevice node = model.Create(SymplNodeTypes.SymplSerial, Guid.NewGuid());
            ISystemDevice meter = model.Create(SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
            IBus bus = model.Create(SerialRs485Bus.Type);
            node.FindSoleInterface(SerialRs485MasterBusInterface.Type).BusConnection = bus.GetRole(SerialRs485Bus.MasterRole);
            meter.FindSoleInterface(SerialRs485EndpointBusInterface.Type).BusConnection = bus.GetRole(SerialRs485Bus.EndpointRole);

            var port = DispatchProxy.Create<ISerialInterface, EventsStandIn>();
            var portState = (EventsStandIn)(object)port;
            portState.Device = node;
            var repository = DispatchProxy.Create<IFunctionalInterfaceRepository<ISerialInterface>, EventsStandIn>();
            ((EventsStandIn)(object)repository).Port = port;
            var devicesManager = DispatchProxy.Create<IDevicesManager, EventsStandIn>();
            using var manager = new ExternalModbusManager(DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), devicesManager, model, repository);

            IModbusFactory factory = manager.ModbusManager.Factory;
            IDeviceConfig config = factory.CreateDeviceConfig(Guid.NewGuid(), "Show load config " + Guid.NewGuid(), 250);
            config.ValueConfigs.AddValueConfig(factory.CreateValueConfig("Level", "", "", ModbusValueType.Int16,
                ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1,
                new[] { factory.CreateByteAddressMapping(0x10, HighLow.High), factory.CreateByteAddressMapping(0x10, HighLow.Low) },
                new IValueRefreshTime[0], 250, 1.0, ""));
            Assert.True(manager.ModbusManager.DeviceConfigs.AddDeviceConfig(config));
            try
            {
                meter.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeConfigId, config.Id);
                meter.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeActive, true);
                meter.FindSoleInterface(ModbusBusSerialInterface.Type).SetAttributeValue(ModbusBusSerialInterface.AttributeBusId, BusId);
                var managedMeter = DispatchProxy.Create<IManagedDevice, BlocksSymplTraceTests.DevicesStandIn>();
                ((BlocksSymplTraceTests.DevicesStandIn)(object)managedMeter).SystemDevice = meter;

                // As the devices manager reports it when the show is loaded.
                ((EventsStandIn)(object)devicesManager).EndpointDevicesChanged(devicesManager,
                    new ListChangedEventArgs<IManagedDevice>(null, new List<IManagedDevice> { managedMeter }, ListAction.Add));

                // Value processing starts 5 s after the port is attached.
                Assert.True(portState.Sent.TryTake(out byte[] request, 15000));
                Assert.Equal(new byte[] { BusId, 0x03, 0x00, 0x10, 0x00, 0x01 }, request.Take(6).ToArray());
            }
            finally
            {
                manager.ModbusManager.DeviceConfigs.RemoveDeviceConfig(config.Id);
            }
        }

        [Fact]
        public void GeniusPortsShowReactivePowerInVarAndApparentPowerInVa()
        {
            using var manager = new ExternalModbusManager(DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(),
                DispatchProxy.Create<IDevicesManager, EventsStandIn>(), new SystemModel(),
                DevicesManagerTests.DefaultProxy.Create<IFunctionalInterfaceRepository<ISerialInterface>>());
            IDeviceConfig genius = manager.ModbusManager.DeviceConfigs.GetDeviceConfigById(Guid.Parse("D45EB20E-C773-4624-9607-865D6887A39F"));

            IValueConfig reactive = genius.ValueConfigs.GetValueConfig("Power Reactive #1");
            IValueConfig apparent = genius.ValueConfigs.GetValueConfig("Power Apparent #1");
            Assert.Equal(("mVar", "Var"), (reactive.Unit, reactive.ScaledUnit));
            Assert.Equal(("mVA", "VA"), (apparent.Unit, apparent.ScaledUnit));
        }
    }
}
