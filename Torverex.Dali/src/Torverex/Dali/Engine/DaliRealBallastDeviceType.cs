/*
 * None is -1 and the device types run from 0 to 9; Max, declared last without a value, becomes 10,
 * equal to the count of types 0 to 9.
 */
namespace Torverex.Dali.Engine
{
    public enum DaliRealBallastDeviceType
    {
        None = -1,
        Dt0FluorescentLamps = 0,
        Dt1EmergencyLighting = 1,
        Dt2DischargeLamps = 2,
        Dt3HalogenLamps = 3,
        Dt4SupplyVoltageController = 4,
        Dt5DigitalToVoltage = 5,
        Dt6LedModules = 6,
        Dt7SwitchingFunction = 7,
        Dt8ColorControl = 8,
        Dt9Sequencer = 9,
        Max,
    }
}
