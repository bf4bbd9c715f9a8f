using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Dali.Simulator;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// The line engine of <see cref="Torverex.Dali.DaliManager"/> driving a simulated DALI line.
    /// </summary>
    public class DaliLineEngineTests
    {
        [Fact]
        public void ScanFindsSimulatedBallastsWithDeviceTypesAndMemoryBank()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            line.Simulator.AddBallast(3, 0x123456);
            line.Simulator.AddBallast(7, 0x654321);
            line.Simulator.SetBallastDt8Properties(7, (byte)DaliSimulatorBallastDevice.CteColorType.Ct);

            line.Start();

            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.Devices.GetDevices().Count(d => d.OperationCurrentState == DaliDeviceState.Online) == 2));
            var ballast3 = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);
            var ballast7 = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 7);
            Assert.Equal(0x123456u, ballast3.RandomAddress);
            Assert.Equal(new[] { DaliRealBallastDeviceType.Dt0FluorescentLamps }, ballast3.DeviceTypes);
            Assert.Equal(new[] { DaliRealBallastDeviceType.Dt8ColorControl }, ballast7.DeviceTypes);
            // Memory bank 0 (last location 0x1A, then the simulated ballast's GTIN) names bank 1 as the
            // last bank, which is read too.
            Assert.Equal(new byte[] { 0, 1 }, ballast3.MemoryBanks.Keys.ToArray());
            Assert.Equal(0x1B, ballast3.MemoryBanks[0].Length);
            Assert.Equal(0x10, ballast3.MemoryBanks[1].Length);
            Assert.Equal(new byte[] { 0x04, 0x01, 0x23, 0x45, 0x67, 0x89 }, ballast3.MemoryBanks[0].Skip(3).Take(6).ToArray());
        }

        [Fact]
        public void AutomaticAddressingGivesEachBallastAShortAddress()
        {
            using var line = new SimulatedDaliLine(TaskManageType.AddressAllDevices);
            line.Simulator.AddBallast(0xFF, 0x100000);
            line.Simulator.AddBallast(0xFF, 0x200000);
            line.Simulator.AddBallast(0xFF, 0x300000);

            line.Start();

            // The new addresses are confirmed by the scan that follows the addressing: the ballasts
            // answer at them.
            Assert.True(SimulatedDaliLine.WaitUntil(() =>
                line.Engine.Devices.GetDevices().Count(d => d.HasShortAddress && !d.IsScanPending && d.OperationCurrentState == DaliDeviceState.Online) == 3, 60000));
            var addresses = line.Engine.Devices.GetDevices().Select(d => d.ShortAddress).OrderBy(a => a).ToArray();
            Assert.Equal(new byte[] { 0, 1, 2 }, addresses);
        }
            [Fact]
        public void DirectArcPowerSetsTheLampLevel()
        {
            using var line = StartScannedLine(3);

            line.Engine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.DaliStandard, DaliAddressType.Single, 3,
                DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue, 200));

            // The engine reads the level back from the simulated ballast.
            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);
            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.ActualLevel.Value == 200, 10000));
        }

        [Fact]
        public void GroupLevelReachesOnlyTheGroupMembers()
        {
            using var line = StartScannedLine(3, 4);
            var deviceId = Guid.NewGuid();
            var groupId = Guid.NewGuid();
            line.Manager.AddVirtualDevice(deviceId, line.LineId, DaliBallastColorType.Intensity, DaliProtocolType.DaliStandard, 3);
            line.Manager.AddVirtualGroup(groupId);
            line.Manager.AssignVirtualGroupToVirtualDevice(groupId, deviceId);
            line.Engine.AssignDeviceConfig(DaliProtocolType.DaliStandard, 3, 0xFF, deviceId, DaliDeviceType.StdBallast, null, new List<DaliKeyValuePair>());
            var member = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);
            var other = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 4);
            // The device check puts the ballast into DALI group 0, the group's number on this line.
            Assert.True(SimulatedDaliLine.WaitUntil(() => member.PropObjMemberOfGroups.Value == 1, 15000));

            line.Manager.ExecuteInstantGroupCommand(new DaliInstantGroupCommand(DaliInstantGroupCommand.GroupCommandType.StdSetArcValue, groupId, 180));

            Assert.True(SimulatedDaliLine.WaitUntil(() => member.ActualLevel.Value == 180, 10000));
            line.Engine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.DaliStandard, DaliAddressType.Single, 4,
                DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel, 0));
            Assert.True(SimulatedDaliLine.WaitUntil(() => other.ActualLevel.Value == 1, 10000));
        }

        [Fact]
        public void GroupSceneRecallSetsTheStoredSceneLevel()
        {
            using var line = StartScannedLine(3);
            var deviceId = Guid.NewGuid();
            var groupId = Guid.NewGuid();
            line.Manager.AddVirtualDevice(deviceId, line.LineId, DaliBallastColorType.Intensity, DaliProtocolType.DaliStandard, 3);
            line.Manager.AddVirtualGroup(groupId);
            line.Manager.AssignVirtualGroupToVirtualDevice(groupId, deviceId);
            line.Engine.AssignDeviceConfig(DaliProtocolType.DaliStandard, 3, 0xFF, deviceId, DaliDeviceType.StdBallast, null, new List<DaliKeyValuePair>());
            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);
            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.PropObjMemberOfGroups.Value == 1, 15000));
            // Scene 2 of the ballast: level 77.
            var storeScene = new DaliTransaction(null, 1, null);
            storeScene.AddCommand(new Torverex.Dali.Engine.Commands.StdBallast.Std1Dtr0(77));
            storeScene.AddCommand(new Torverex.Dali.Engine.Commands.StdBallast.Std1SetSceneLevelFromDtr0(DaliAddressType.Single, 3, 2));
            line.Engine.EnqueueTransaction(storeScene);
            Assert.True(SimulatedDaliLine.WaitUntil(() => storeScene.IsFinished, 10000));

            line.Manager.ExecuteInstantGroupCommand(new DaliInstantGroupCommand(groupId, DaliInstantGroupCommand.GroupCommandType.StdGoToScene, 2));

            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.ActualLevel.Value == 77, 10000));
        }

        [Fact]
        public void CommandsWithoutReplyAreSentWithoutWaitingForAnAnswer()
        {
            using var line = new SimulatedDaliLine();
            line.Start();
            var transaction = new DaliTransaction(null, 1, null);
            transaction.AddCommand(new Torverex.Dali.Engine.Commands.StdBallast.Std2Ping());
            transaction.AddCommand(new Torverex.Dali.Engine.Commands.StdBallast.Std2WriteMemoryLocationNoReplyFromDtr0Dtr1(0x12));
            line.Engine.EnqueueTransaction(transaction);

            Assert.True(SimulatedDaliLine.WaitUntil(() => transaction.IsFinished, 10000));
            Assert.False(transaction.HasError);
            Assert.Equal(DaliTransaction.CommandResult.Sent, transaction.GetResult(0));
            Assert.Equal(DaliTransaction.CommandResult.Sent, transaction.GetResult(1));
        }

        [Fact]
        public void ColourTemperatureReachesTheDt8Lamp()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            line.Simulator.AddBallast(6, 0x123456);
            line.Simulator.SetBallastDt8Properties(6, (byte)DaliSimulatorBallastDevice.CteColorType.Ct);
            line.Start();
            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring));

            // 250 mirek = 4000 K.
            line.Engine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.DaliStandard, DaliAddressType.Single, 6,
                DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature, 250));

            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 6);
            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.ColourTemperatureMirek == 250, 10000));
        }

        [Fact]
        public void RgbColourReachesTheDt8RgbLamp()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            line.Simulator.AddBallast(6, 0x123456);
            line.Simulator.SetBallastDt8Properties(6, (byte)DaliSimulatorBallastDevice.CteColorType.Rgb);
            line.Start();
            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring));

            // Hue 0, full saturation: red (SET TEMPORARY RGB DIMLEVEL, then ACTIVATE).
            line.Engine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.DaliStandard, DaliAddressType.Single, 6,
                DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl, DaliGeneric.AhslToUInt(0, 0, 255, 255)));

            // The engine reads the lamp's red, green and blue levels back.
            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 6);
            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.RgbwLevels[0] == 254, 10000));
            Assert.Equal(new byte[] { 254, 0, 0 }, ballast.RgbwLevels.Take(3).ToArray());
        }

        [Fact]
        public void InputDevicesRaiseTheirInputSignals()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices, DaliLineInputType.SyrovioInput);
            line.Simulator.AddButtonSwitchInput(10, 0x010101);
            line.Simulator.AddMotionDetectorInput(11, 0x020202);
            line.Simulator.AddLightSensorInput(12, 0x030303);
            var signals = new System.Collections.Concurrent.ConcurrentDictionary<byte, DaliOsmInputSignalEventArgs>();
            line.Engine.DeviceInputSignal += (sender, e) => signals[e.ShortAddress] = (DaliOsmInputSignalEventArgs)e;

            line.Start();

            Assert.True(SimulatedDaliLine.WaitUntil(() => signals.Count == 3));
            Assert.Equal(DaliOsmInputSignalEventArgs.InputSignalType.Button, signals[10].SignalType);
            Assert.Equal(DaliOsmInputSignalEventArgs.InputSignalType.MotionDetector, signals[11].SignalType);
            Assert.Equal(1ul, signals[11].Value);
            Assert.Equal(DaliOsmInputSignalEventArgs.InputSignalType.LightSensor, signals[12].SignalType);
            Assert.Equal(100ul, signals[12].Value);
        }

        [Fact]
        public void TwoBallastsOnOneShortAddressAreReportedAsCollision()
        {
            using var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            line.Simulator.AddBallast(5, 0x111111);
            line.Simulator.AddBallast(5, 0x222222);

            line.Start();

            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 5) != null));
            Assert.True(line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 5).IsCollisionDetected);
        }

        [Fact]
        public void BallastThatStopsAnsweringGoesOffline()
        {
            using var line = StartScannedLine(3);
            var ballast = line.Engine.Devices.GetDeviceFromList(DaliProtocolType.DaliStandard, 3);

            // The ballast loses its short address, so the device check gets no answer there.
            line.Engine.DeleteRealDeviceShortAddress(DaliProtocolType.DaliStandard, 3);

            Assert.True(SimulatedDaliLine.WaitUntil(() => ballast.OperationCurrentState == DaliDeviceState.Offline, 15000));
        }

        private static SimulatedDaliLine StartScannedLine(params byte[] shortAddresses)
        {
            var line = new SimulatedDaliLine(TaskManageType.ScanDevices);
            foreach (var shortAddress in shortAddresses)
            {
                line.Simulator.AddBallast(shortAddress, (uint)(0x100000 + shortAddress));
            }

            line.Start();
            Assert.True(SimulatedDaliLine.WaitUntil(() => line.Engine.CurrentTaskItem?.Id == TaskItem.ItemId.Monitoring));
            return line;
        }
    }
}
