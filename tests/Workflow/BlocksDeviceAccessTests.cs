using System;
using System.IO;
using System.Reflection;
using SympholightCore.Cache;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Tests.Devices;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The "Observe Controller" block of a running workflow, targeting a Butler XT of the show whose
    /// live device carries the ENet configuration filled from the controller's device info reports.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksDeviceAccessTests : IDisposable
    {
        /// <summary>The controller on the network: its configuration is the one 025 builds from its device info.</summary>
        private sealed class StandInController : LiveDevice<string>
        {
            public StandInController(IDevicesManager owner, IDeviceConfiguration configuration) : base(owner, LiveDeviceType.ENet2Legacy)
            {
                Identifier = "butler-1";
                DeviceConfiguration = configuration;
            }
            public override bool IsOnline => true;
            public override bool IsAvailable => true;
            public override bool IsDeviceNotificationEnabled { get; set; }
            public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
            public override void AssignSystemDevice(ISystemDevice systemDevice) { }
            public override void RemoveSystemDevice() { }
        }

        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private readonly string _cacheDirectory = Path.Combine(Path.GetTempPath(), "h8-deviceaccess-" + Guid.NewGuid().ToString("N"));
        private readonly CacheManager _cacheManager;
        private readonly ISystemDevice _device;
        private readonly ENet2DeviceConfigurationLegacy _configuration;
        private readonly WorkflowTestHost _host;

        public BlocksDeviceAccessTests()
        {
            var model = new SystemModel();
            model.RegisterEndpointDeviceType(LegacyENetControllerTypes.ButlerXt);
            _device = model.Create(LegacyENetControllerTypes.ButlerXt, Guid.NewGuid());
            _configuration = new ENet2DeviceConfigurationLegacy(Report(452), DeviceConfiguration.DefaultNameProperty);

            var manager = DispatchProxy.Create<IDevicesManager, BlocksSymplTraceTests.DevicesStandIn>();
            var managed = DispatchProxy.Create<IManagedInterface, BlocksSymplTraceTests.DevicesStandIn>();
            var controller = new StandInController(manager, _configuration);
            foreach (var proxy in new object[] { manager, managed })
            {
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).SystemDevice = _device;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).LiveDevice = controller;
                ((BlocksSymplTraceTests.DevicesStandIn)proxy).Managed = managed;
            }

            _cacheManager = new CacheManager(_cacheDirectory);
            var observer = new WorkflowShowTopologyObserver(model, DevicesManagerTests.DefaultProxy.Create<IShowFileManager>());
            _host = new WorkflowTestHost(design =>
            {
                var runtimeFactory = new DeviceAccessRuntimeBlockFactory(manager, design, new FunctionalInterfaceProvider(), _cacheManager);
                // The core names the cache after the show before the workflow runs.
                runtimeFactory.CacheIdentifier = "DeviceAccessTest";
                return new (SympholightCore.Workflow.Model.DesignTimeBlockFactory, SympholightCore.Workflow.Engine.RuntimeBlockFactory)[]
                {
                    (new DeviceAccessDesignTimeBlockFactory(manager, observer, design, new InlineTarget()), runtimeFactory)
                };
            });
        }

        public void Dispose()
        {
            _host.Dispose();
            _cacheManager.Dispose();
            try
            {
                Directory.Delete(_cacheDirectory, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>A device info report of a Butler XT with the given temperature in tenths of a degree.</summary>
        private static ENetDeviceInfoButlerXtEnhanced Report(int deciDegrees)
        {
            return new ENetDeviceInfoButlerXtEnhanced
            {
                DeviceName = "Butler",
                Temperature = new ENetTemperature { Value = deciDegrees, Prefix = ENetPrefix.Deci, Unit = ENetUnit.Centigrade },
                FanRpm = 1200
            };
        }

        [Fact]
        public void ControllerValuesReachTheBlocksPortsAndFollowEachNewReport()
        {
            var block = _host.Create(DeviceAccessBlock.Type, _device.ID.ToString());
            var temperaturePort = "Property_" + ENet2DeviceConfigurationLegacy.TemperatureProperty.Identifier.Replace(" ", string.Empty);
            var fanPort = "Property_" + ENet2DeviceConfigurationLegacy.FanRpmProperty.Identifier.Replace(" ", string.Empty);

            // The block takes its ports from the configuration type of the targeted controller, but for the excluded ones.
            Assert.NotNull(block.FindPortByIdentifier(temperaturePort));
            Assert.Null(block.FindPortByIdentifier(fanPort));
            WaitFor(() => Equals(_host.RuntimeValue(block, temperaturePort), 45.2));
            Assert.Equal(45.2, _host.RuntimeValue(block, temperaturePort));

            _configuration.Update(Report(501));

            WaitFor(() => Equals(_host.RuntimeValue(block, temperaturePort), 50.1));
            Assert.Equal(50.1, _host.RuntimeValue(block, temperaturePort));
        }
    }
}
