using System;
using System.Linq;
using System.Reflection;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Blocks.Modbus.Engine;
using SympholightCore.Workflow.Blocks.Modbus.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;
using Torverex.Tests.Devices;
using Torverex.Tests.Modbus;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The Modbus device block of a running workflow, targeting a serial Modbus device of the show
    /// that the core's Modbus manager polls: the register read from the device reaches the block's
    /// output, and a value at the block's input is written to the device; without a default group
    /// the block shows every value of the configuration.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksModbusTests : IDisposable
    {
        private const byte BusId = 9;

        private readonly ExternalModbusManager _modbus;
        private readonly IDeviceConfig _config;
        private readonly ExternalModbusDevice _device;
        private readonly ModbusDeviceStandIn _standIn;
        private readonly WorkflowTestHost _host;

        public BlocksModbusTests()
        {
            var model = new SystemModel();
            var manager = DispatchProxy.Create<IDevicesManager, BlocksSymplTraceTests.DevicesStandIn>();
            _modbus = new ExternalModbusManager(DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), manager, model,
                DevicesManagerTests.DefaultProxy.Create<IFunctionalInterfaceRepository<ISerialInterface>>());

            // The device configuration: a level to read (holding register 0x10) and a set point to write (register 0x20) in tenths.
            IModbusFactory factory = _modbus.ModbusManager.Factory;
            _config = factory.CreateDeviceConfig(Guid.NewGuid(), "Block test config " + Guid.NewGuid(), 250);
            _config.ValueConfigs.AddValueConfig(factory.CreateValueConfig("Level", "", "", ModbusValueType.Int16,
                ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1,
                new[] { factory.CreateByteAddressMapping(0x10, HighLow.High), factory.CreateByteAddressMapping(0x10, HighLow.Low) },
                new IValueRefreshTime[0], 250, 1.0, ""));
            _config.ValueConfigs.AddValueConfig(factory.CreateValueConfig("Setpoint", "", "", ModbusValueType.UInt16,
                ModbusReadFunction.None, ModbusWriteFunction.WriteSingleRegister, 0,
                new[] { factory.CreateByteAddressMapping(0x20, HighLow.High), factory.CreateByteAddressMapping(0x20, HighLow.Low) },
                new IValueRefreshTime[0], 250, 0.1, ""));
            // Both in the default group, whose values the block shows as ports.
            _config.ValueConfigs.Groups.AddGroup(factory.CreateValueConfigGroup("Main", new[] { "Level", "Setpoint" }));
            _config.ValueConfigs.Groups.DefaultGroupIdentifier = "Main";
            Assert.True(_modbus.ModbusManager.DeviceConfigs.AddDeviceConfig(_config));

            // The show's serial Modbus device, active, with that configuration.
            ISystemDevice showDevice = model.Create(SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
            showDevice.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeConfigId, _config.Id);
            showDevice.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeActive, true);
            showDevice.FindSoleInterface(ModbusBusSerialInterface.Type).SetAttributeValue(ModbusBusSerialInterface.AttributeBusId, BusId);
            var managed = DispatchProxy.Create<IManagedDevice, BlocksSymplTraceTests.DevicesStandIn>();
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).SystemDevice = showDevice;
            _device = _modbus.AddSerialModbusDevice(managed);
            // The device on the RS-485 bus of a controller (as attaching the controller's port gives it, without the start-up wait).
            _standIn = new ModbusDeviceStandIn((ISerialModbusDevice)_device.ModbusDevice);
            ((ISerialModbusDevice)_device.ModbusDevice).SerialBusId = Guid.NewGuid();
            _standIn.Registers[0x10] = 0x0123;

            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new ModbusDeviceDesignTimeBlockFactory(design, _modbus), new ModbusDeviceRuntimeBlockFactory(design, _modbus)),
                (MathDesignTimeBlockFactory.Instance, MathRuntimeBlockFactory.Instance)
            });
        }

        public void Dispose()
        {
            _host.Stop();
            _standIn.Detach();
            // The Modbus manager is the process-wide one that other tests use too: only this
            // test's device and configuration are taken out of it, the manager is not disposed.
            _modbus.DeleteModbusDevice(_device.Id);
            _modbus.ModbusManager.DeviceConfigs.RemoveDeviceConfig(_config.Id);
            _host.Dispose();
        }

        [Fact]
        public void TheDevicesRegisterReachesTheOutputAndTheInputIsWrittenToTheDevice()
        {
            var block = _host.Create(ModbusDeviceBlock.Type, _device.Id.ToString());
            Assert.NotNull(block.FindPortByIdentifier(ModbusDeviceBlock.OutputPortIdentifierPrefix + "Level"));

            WaitFor(() => Equals(_host.RuntimeValue(block, ModbusDeviceBlock.OutputPortIdentifierPrefix + "Level"), 0x0123L), 10);
            Assert.Equal(0x0123L, _host.RuntimeValue(block, ModbusDeviceBlock.OutputPortIdentifierPrefix + "Level"));

            // A formula drives the set point, which the block writes as a scaled value: 30.0 is 300 tenths.
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            math.GetPort(MathBlock.ResultOutPort).Connect(block.Ports.First(p => p.Identifier == ModbusDeviceBlock.InputPortIdentifierPrefix + "Setpoint"));
            InputProperty<double>(math, "x0").Value = 30.0;

            WaitFor(() => _standIn.Registers.TryGetValue(0x20, out ushort written) && written == 300, 10);
            Assert.Equal((ushort)300, _standIn.Registers[0x20]);
        }

        [Fact]
        public void WithoutADefaultGroupTheBlockShowsEveryValue()
        {
            _config.ValueConfigs.Groups.DefaultGroupIdentifier = null;

            var block = _host.Create(ModbusDeviceBlock.Type, _device.Id.ToString());

            Assert.NotNull(block.FindPortByIdentifier(ModbusDeviceBlock.OutputPortIdentifierPrefix + "Level"));
            Assert.NotNull(block.FindPortByIdentifier(ModbusDeviceBlock.InputPortIdentifierPrefix + "Setpoint"));
        }
    }
}
