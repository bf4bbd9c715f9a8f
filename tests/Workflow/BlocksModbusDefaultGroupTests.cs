using System;
using System.Reflection;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Blocks.Modbus.Engine;
using SympholightCore.Workflow.Blocks.Modbus.Model;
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
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The Modbus device block for a device whose configuration has no default group: the block
    /// is created, with every value of the configuration as a port.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksModbusDefaultGroupTests : IDisposable
    {
        private readonly ExternalModbusManager _modbus;
        private readonly IDeviceConfig _config;
        private readonly ExternalModbusDevice _device;
        private readonly WorkflowTestHost _host;

        public BlocksModbusDefaultGroupTests()
        {
            var model = new SystemModel();
            var manager = DispatchProxy.Create<IDevicesManager, BlocksSymplTraceTests.DevicesStandIn>();
            _modbus = new ExternalModbusManager(DevicesManagerTests.DefaultProxy.Create<IShowFileManager>(), manager, model,
                DevicesManagerTests.DefaultProxy.Create<IFunctionalInterfaceRepository<ISerialInterface>>());

            // A configuration with a value to read and one to write, in a group but none of them the default.
            IModbusFactory factory = _modbus.ModbusManager.Factory;
            _config = factory.CreateDeviceConfig(Guid.NewGuid(), "No default group " + Guid.NewGuid(), 250);
            _config.ValueConfigs.AddValueConfig(factory.CreateValueConfig("Level", "", "", ModbusValueType.Int16,
                ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.Disable, 1,
                new[] { factory.CreateByteAddressMapping(0x10, HighLow.High), factory.CreateByteAddressMapping(0x10, HighLow.Low) },
                new IValueRefreshTime[0], 250, 1.0, ""));
            _config.ValueConfigs.AddValueConfig(factory.CreateValueConfig("Setpoint", "", "", ModbusValueType.UInt16,
                ModbusReadFunction.None, ModbusWriteFunction.WriteSingleRegister, 0,
                new[] { factory.CreateByteAddressMapping(0x20, HighLow.High), factory.CreateByteAddressMapping(0x20, HighLow.Low) },
                new IValueRefreshTime[0], 250, 1.0, ""));
            _config.ValueConfigs.Groups.AddGroup(factory.CreateValueConfigGroup("Main", new[] { "Level" }));
            Assert.True(_modbus.ModbusManager.DeviceConfigs.AddDeviceConfig(_config));

            ISystemDevice showDevice = model.Create(SerialRs485EndpointTypes.SerialModbusDevice, Guid.NewGuid());
            showDevice.FindSoleInterface(ModbusBusGenericInterface.Type).SetAttributeValue(ModbusBusGenericInterface.AttributeConfigId, _config.Id);
            var managed = DispatchProxy.Create<IManagedDevice, BlocksSymplTraceTests.DevicesStandIn>();
            ((BlocksSymplTraceTests.DevicesStandIn)(object)managed).SystemDevice = showDevice;
            _device = _modbus.AddSerialModbusDevice(managed);

            _host = new WorkflowTestHost(design => new (DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new ModbusDeviceDesignTimeBlockFactory(design, _modbus), new ModbusDeviceRuntimeBlockFactory(design, _modbus))
            });
        }

        public void Dispose()
        {
            _host.Stop();
            _modbus.DeleteModbusDevice(_device.Id);
            _modbus.ModbusManager.DeviceConfigs.RemoveDeviceConfig(_config.Id);
            _host.Dispose();
        }

        [Fact]
        public void WithoutADefaultGroupTheBlockShowsEveryValue()
        {
            var block = _host.Create(ModbusDeviceBlock.Type, _device.Id.ToString());

            Assert.NotNull(block.FindPortByIdentifier(ModbusDeviceBlock.OutputPortIdentifierPrefix + "Level"));
            Assert.NotNull(block.FindPortByIdentifier(ModbusDeviceBlock.InputPortIdentifierPrefix + "Setpoint"));
        }
    }
}
