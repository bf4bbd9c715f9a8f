using SympholightCore.DaliSL;
using Torverex.Contracts.Dali;
using Torverex.Dali;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
    /// <summary>
    /// The input configuration that scripts build (DaliAccessProvider) and that the DALI manager
    /// hands to the line engine as a property list.
    /// </summary>
    public class DaliInputConfigurationTests
    {
        [Fact]
        public void SettingsAreStoredPerInstanceAndOnlyForTheirSensorType()
        {
            var configuration = new DaliInputConfiguration(new[] { InputInstanceTypes.PushButton, InputInstanceTypes.LightSensor });

            Assert.True(configuration.SetPushButtonEventFilter(0, false, true, true, false, false, false, false, false));
            // Instance 0 is a push button, and there is no instance 2.
            Assert.False(configuration.SetLightSensorHysteresis(0, 5));
            Assert.False(configuration.SetPushButtonShortTimer(2, 5));
            // Seconds are stored as milliseconds.
            Assert.True(configuration.SetInstanceValueRefreshRate(1, 5));

            var properties = configuration.Properties;
            Assert.Equal(2, properties.Count);
            Assert.Equal(0x06u, properties[DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(0) + DaliDevicePropertyIds.PropIdInpInstanceEventFilter]);
            Assert.Equal(5000u, properties[DaliDevicePropertyIds.CreatePropIdInpInstancePrefix(1) + DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs]);
            Assert.Equal(DaliDeviceTypes.Input, configuration.DeviceType);
        }

        [Fact]
        public void MemoryBanksTravelAsTheScriptTheLineEngineDecodes()
        {
            var configuration = new DaliInputConfiguration(new[] { InputInstanceTypes.Generic });
            Assert.True(configuration.CreateMemoryBank(1));
            Assert.False(configuration.CreateMemoryBank(1));
            configuration.GetMemoryBank(1).SetValue(3, 10);
            configuration.GetMemoryBank(1).SetValue(4, 20);

            configuration.AssignMemoryBanks();

            var script = (string)configuration.Properties[DaliDevicePropertyIds.PropIdMemoryBanks];
            Assert.True(DaliMemoryBanksScriptEnDeCoder.ScriptToMemoryBanks(script, out var banks));
            Assert.Equal(10, banks[1][3]);
            Assert.Equal(20, banks[1][4]);
        }
    }
}
