using System;
using System.Reflection;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.SymplTrace.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Description;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The SymplTrace sensor block of a running workflow, targeting a sensor box of the show whose
    /// live device is a stand-in that transmits the readings the test gives it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksSymplTraceTests : IDisposable
    {
        /// <summary>A sensor box on the line: hands on the readings it is given and counts the refresh requests.</summary>
        private sealed class StandInSensorBox : LiveDevice<string>, ISymplTraceSensorBox
        {
            public StandInSensorBox(IDevicesManager owner) : base(owner, LiveDeviceType.SymplTraceSensor) { Identifier = "box-1"; }
            public override bool IsOnline => true;
            public override bool IsAvailable => true;
            public override bool IsDeviceNotificationEnabled { get; set; }
            public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
            public override void AssignSystemDevice(ISystemDevice systemDevice) { }
            public override void RemoveSystemDevice() { }
            public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;
            public int RefreshRequests;
            public void UpdateAllSensorData() => RefreshRequests++;
            public void Transmit(SymplTraceSensorData data) => SensorDataTransmitted?.Invoke(this, new ValueEventArgs<SymplTraceSensorData>(data));
        }

        /// <summary>The devices manager and the managed sensor box of the show: one device, online, with the stand-in box as its live device.</summary>
        public class DevicesStandIn : DispatchProxy
        {
            public ISystemDevice SystemDevice;
            public ILiveDevice LiveDevice;
            public IManagedInterface Managed;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "GetInterfaces": return new[] { Managed };
                    case "GetEndpointDevices": return new IManagedDevice[0];
                    case "GetAllDevicesInShow": return new IManagedDevice[] { Managed };
                    case "GetManagedDevice": return ReferenceEquals(args[0], SystemDevice) ? Managed : null;
                    case "get_SystemDevice": return SystemDevice;
                    case "get_SystemDeviceID": return SystemDevice.ID;
                    case "get_DeviceType": return SystemDevice.Type;
                    case "get_LiveDevice": return LiveDevice;
                    case "get_IsShowElement":
                    case "get_IsOnline":
                    case "get_IsAvailable": return true;
                }
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private readonly ISystemDevice _device;
        private readonly StandInSensorBox _box;
        private readonly WorkflowTestHost _host;

        public BlocksSymplTraceTests()
        {
            var model = new SystemModel();
            var type = new SystemDeviceType("SymplTraceSensorBox", null, "Device", null, null, false, new IAttributeDescriptorBase[0]);
            model.RegisterEndpointDeviceType(type);
            _device = model.Create(type, Guid.NewGuid());

            var manager = DispatchProxy.Create<IDevicesManager, DevicesStandIn>();
            var managed = DispatchProxy.Create<IManagedInterface, DevicesStandIn>();
            _box = new StandInSensorBox(manager);
            foreach (var proxy in new object[] { manager, managed })
            {
                ((DevicesStandIn)proxy).SystemDevice = _device;
                ((DevicesStandIn)proxy).LiveDevice = _box;
                ((DevicesStandIn)proxy).Managed = managed;
            }

            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design => new (SympholightCore.Workflow.Model.DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
            {
                (new SymplTraceSensorDesignTimeBlockFactory(manager, observer, new[] { type }, design, new InlineTarget()),
                 new SymplTraceSensorRuntimeBlockFactory(manager, design, new FunctionalInterfaceProvider()))
            });
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        private static SymplTraceSensorData Reading(TorverexSensorType type, double value, SensorDataClassification classification)
        {
            // Only 030 creates readings (its constructor is internal); the controller's handler does so for received data.
            var constructor = typeof(SymplTraceSensorData).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0];
            return (SymplTraceSensorData)constructor.Invoke(new object[] { 0, type, DateTime.UtcNow, value, classification, null });
        }

        [Fact]
        public void ReadingsOfTheTargetedSensorBoxReachTheBlocksOutputs()
        {
            var block = _host.Create(SymplTraceSensorBlock.Type, _device.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null && _box.RefreshRequests > 0);
            // Connecting asks the box for its current readings.
            Assert.Equal(1, _box.RefreshRequests);

            _box.Transmit(Reading(TorverexSensorType.Temperature, 21.5, SensorDataClassification.Live));
            _box.Transmit(Reading(TorverexSensorType.Humidity, 40, SensorDataClassification.Live));
            // Stored readings are history, not the current value.
            _box.Transmit(Reading(TorverexSensorType.Humidity, 99, SensorDataClassification.Storage));

            WaitFor(() => Equals(_host.RuntimeValue(block, SymplTraceSensorBlock.PortHumiditySensor.Identifier), 40d));
            Assert.Equal(21.5, _host.RuntimeValue(block, SymplTraceSensorBlock.PortTemperatureSensor.Identifier));
            Assert.Equal(40d, _host.RuntimeValue(block, SymplTraceSensorBlock.PortHumiditySensor.Identifier));
        }
    }
}
