using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Dali.Engine.Commands.StdInput;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Xunit;

namespace Torverex.Tests.Dali
{
    /// <summary>
    /// The frames that 017's command library builds for the line engine: address byte, opcode and
    /// frame length as the DALI control gear (IEC 62386-102) and input devices (-103) expect them.
    /// </summary>
    public class DaliCommandFrameTests
    {
        [Fact]
        public void DirectArcPowerToShortAddressIsAddressByteAndLevel()
        {
            var command = new Std1DirectArcPowerControl(DaliAddressType.Single, 5, 200);

            Assert.True(command.IsValid);
            Assert.Equal(16, command.BitCount);
            // Short address 5 in bits 1-6, selector bit 0 clear for a direct level.
            Assert.Equal("0AC8", command.GetCommandHexString());
        }

        [Fact]
        public void BroadcastDirectArcPowerUsesBroadcastAddress()
        {
            var command = new Std1DirectArcPowerControl(DaliAddressType.Broadcast, 0, 254);

            Assert.Equal("FEFE", command.GetCommandHexString());
        }

        [Fact]
        public void SceneRecallToGroupSetsGroupAndCommandBits()
        {
            var command = new Std1GoToScene(DaliAddressType.Group, 3, 2);

            Assert.True(command.IsValid);
            Assert.False(command.IsQuery);
            Assert.Equal(0x87, command.StdAddressCode);
            Assert.Equal(0x12, command.StdOpCode);
        }

        [Fact]
        public void SceneAboveFifteenMakesSceneCommandsInvalid()
        {
            Assert.True(new Std1SetSceneLevelFromDtr0(DaliAddressType.Single, 1, 15).IsValid);
            Assert.False(new Std1SetSceneLevelFromDtr0(DaliAddressType.Single, 1, 17).IsValid);
            Assert.False(new Std1GoToScene(DaliAddressType.Single, 1, 16).IsValid);
            Assert.False(new Std1QuerySceneLevel(DaliAddressType.Single, 1, 20).IsValid);
            Assert.False(new Std1RemoveFromScene(DaliAddressType.Single, 1, 16).IsValid);
        }

        [Fact]
        public void ColourTemperatureCommandIsExtendedCommandToShortAddress()
        {
            var command = new Std1Type8SetTemporaryColorTemperatureTc(DaliAddressType.Single, 5);

            Assert.Equal("0BE7", command.GetCommandHexString());
        }

        [Fact]
        public void ShortAddressOutOfRangeMakesCommandInvalid()
        {
            var command = new Std1DirectArcPowerControl(DaliAddressType.Single, 64, 100);

            Assert.False(command.IsValid);
            Assert.Equal(0, command.StdAddressCode);
        }

        [Fact]
        public void GroupAboveFifteenIsRejectedForControlGear()
        {
            Assert.False(DaliCommand.GenerateAddressByte(DaliAddressType.Group, 16, true, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard, out _));
            Assert.True(DaliCommand.GenerateAddressByte(DaliAddressType.Group, 16, false, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliInput, out var inputGroup));
            Assert.Equal(0xA1, inputGroup);
        }

        [Fact]
        public void InputDeviceQueryIsTwentyFourBitFrameWithInstance()
        {
            var command = new InpQueryInputValue(DaliAddressType.Single, 5, 2);

            Assert.True(command.IsQueryExceptAnswer);
            Assert.Equal(24, command.BitCount);
            // Device byte 0x0B (address 5, bit 0 set), instance number 2, opcode 0x8C.
            Assert.Equal("0B028C", command.GetCommandHexString());
        }

        [Fact]
        public void BroadcastInitialiseOfInputDevicesSelectsAllDevices()
        {
            var command = new InpInitialise(DaliAddressType.Broadcast, 0);

            // INITIALISE (device) with data 0xFF: every input device, addressed or not, enters it.
            Assert.Equal("C101FF", command.GetCommandHexString());
        }

        [Fact]
        public void CommandFrameForControllerCarriesCommandBytes()
        {
            var command = new Std1GoToScene(DaliAddressType.Single, 1, 4);
            IDaliCommandFrame frame = DaliCommandFrame.CreateCommandFrame(command.Data0, command.Data1, command.Data2, command.BitCount, command.IsSendTwice, command.Priority, 2, SignalDirection.ToController);

            Assert.Equal(2, frame.LineNo);
            Assert.Equal(SignalDirection.ToController, frame.Direction);
            Assert.Equal(BusReflectionState.None, frame.ReflectionState);
            Assert.Equal(new byte[] { 0x14, 0x03, 0x00 }, frame.Data);
        }

        [Fact]
        public void FrameRepeatedSixtyMillisecondsLaterIsRecognisedAsSentTwice()
        {
            var sentTwice = new DaliSentTwiceCommands();
            var now = HighResolutionCounter.Microseconds;
            byte[] frame = { 0x0B, 0x2A, 0x00 };

            Assert.False(sentTwice.CheckIsSentTwice(frame, now - 60_000));
            Assert.True(sentTwice.CheckIsSentTwice(frame, now));
        }

        [Fact]
        public void DelayFromAnotherDelayAddsTheSecondsInMilliseconds()
        {
            Assert.Equal(3000, DaliCommandBase.GetDelayInMillisForCallingFromAnotherDelay(1000, 2));
        }
    }
}
