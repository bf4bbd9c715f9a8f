using SympholightCore.DaliSL;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Tests.Dali;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
    /// <summary>
    /// An <see cref="ExternalDaliLine"/> over a line engine of 017 that drives the simulated DALI line.
    /// </summary>
    public class ExternalDaliLineTests
    {
        [Fact]
        public void LevelSetForABallastOfTheLineReachesTheSimulatedLamp()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            line.Simulator.AddBallast(3, 0x100003);
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            using var externalLine = new ExternalDaliLine(line.Engine, devicesManager, line.Manager, "Line 1", null, null, null);
            // The DALI manager of the core joins each line this way.
            line.Engine.DevicesChanged += externalLine.OnChangeDevices;
            line.Start();

            // The scan finds the ballast and the line adds it as a live ballast.
            Assert.True(SimulatedDaliLine.WaitUntil(() => externalLine.GetLiveDevice(DaliProtocolType.DaliStandard, 3, 255) is ILiveDaliBallast, 15000));
            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring, 15000));
            var liveBallast = (ILiveDaliBallast)externalLine.GetLiveDevice(DaliProtocolType.DaliStandard, 3, 255);

            liveBallast.SetLevel(200);

            // The engine reads the level back from the simulated ballast.
            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);
            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.ActualLevel.Value == 200, 10000));
            line.Engine.DevicesChanged -= externalLine.OnChangeDevices;
        }

        [Fact]
        public void ButtonFoundOnASyrovioLineBecomesALiveInputOfItsType()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices, DaliLineInputType.SyrovioInput);
            line.Simulator.AddButtonSwitchInput(10, 0x010101);
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            using var externalLine = new ExternalDaliLine(line.Engine, devicesManager, line.Manager, "Line 1", null, null, null);
            line.Engine.DevicesChanged += externalLine.OnChangeDevices;
            line.Start();

            Assert.True(SimulatedDaliLine.WaitUntil(() => externalLine.GetLiveDevice(DaliProtocolType.SyrovioInput, 10, 255) is ILiveDaliInput input
                && input.Type == Torverex.Devices.Interfaces.Dali.DaliOsmInputTypes.DaliButton, 15000));
            line.Engine.DevicesChanged -= externalLine.OnChangeDevices;
        }

        [Fact]
        public void ReadErrorOfARandomAddressIsReportedAsAShortAddressConflict()
        {
            using var line = new SimulatedDaliLine();
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            using var externalLine = new ExternalDaliLine(line.Engine, devicesManager, line.Manager, "Line 1", null, null, null);
            DaliDeviceStateEventArgs reported = null;
            externalLine.DeviceStateChanged += (_, e) => reported = e;

            line.Engine.TriggerDevicePropertyChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ValueError,
                line.LineId, SimulatedDaliLine.LineNo, System.Guid.NewGuid(), DaliProtocolType.SyrovioInput, 10, 255,
                Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress, Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress, 0u, true));

            var error = Assert.IsType<DaliDeviceErrorStateEventArgs>(reported);
            Assert.Equal(DaliDeviceErrorStateEventArgs.DeviceStateErrorType.ShortAddressConflict, error.ErrorState);
        }

        [Fact]
        public void FactoryGivesEachDali2InputTypeItsLiveClass()
        {
            using var line = new SimulatedDaliLine();
            var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<ISynchronizationTarget>(),
                DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
            var factory = new LiveDaliDeviceFactory();
            var name = new Torverex.Contracts.Internal.Devices.StringPropertyDescriptor("LiveName", Torverex.Contracts.Internal.Devices.PropertyAccess.Read, true, "The name of the device.", string.Empty);
            ILiveDaliDevice Create(ILiveDaliDevice parent, byte instanceNo, Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType type)
                => factory.Create(devicesManager, parent, new DaliDeviceAddress(line.LineId, DaliProtocolType.DaliInput, 4, instanceNo), line.Engine, type, name, false);

            var device = Create(null, 255, DaliStdInputTypes.DaliStdInputDevice);

            Assert.IsAssignableFrom<ILiveDaliInputDevice>(device);
            Assert.IsAssignableFrom<ILiveDaliInputPushButton>(Create(device, 0, DaliStdInputTypes.DaliStdInputPushButton));
            Assert.IsAssignableFrom<ILiveDaliInputOccupancySensor>(Create(device, 1, DaliStdInputTypes.DaliStdInputOccupancySensor));
            Assert.IsAssignableFrom<ILiveDaliInputLightSensor>(Create(device, 2, DaliStdInputTypes.DaliStdInputLightSensor));
            Assert.IsAssignableFrom<ILiveDaliInputAbsolute>(Create(device, 3, DaliStdInputTypes.DaliStdInputAbsolute));
            var generic = Create(device, 4, DaliStdInputTypes.DaliStdInputGeneric);
            Assert.IsAssignableFrom<ILiveDaliInputGeneric>(generic);
            Assert.Same(device, generic.ParentLiveDevice);
            Assert.Null(factory.Create(devicesManager, null, new DaliDeviceAddress(line.LineId, DaliProtocolType.None, 4, 255), line.Engine, DaliStdInputTypes.DaliStdInputDevice, name, false));
        }
    }
}
