/*
 * Device types numbered implicitly 0 to 8 in declaration order, plus explicit 254 and 255 for
 * NotSpecified and MultipleTypes; values 9 to 253 have no name.
 */
namespace Torverex.Dali.Engine
{
    public enum DaliBallastDeviceType
    {
        Type0FluorescentLamps,
        Type1SelfContainedEmergencyLighting,
        Type2DischargeLamps,
        Type3LowVoltageHalogenLamps,
        Type4SupplyVoltageControllerForIncandescentLamps,
        Type5DigitalSignalToDcVoltage,
        Type6LedModules,
        Type7SwitchingFunction,
        Type8ColorControl,
        NotSpecified = 254,
        MultipleTypes = 255
    }
}
