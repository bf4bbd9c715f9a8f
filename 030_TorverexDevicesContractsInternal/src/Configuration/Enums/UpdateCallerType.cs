namespace Torverex.Devices.Contracts.Internal.Configuration.Enums
{
    /// <summary>
    /// Identifies which operation triggered an update; None is the default value 0.
    /// </summary>
    public enum UpdateCallerType
    {
        None,

        ProjectLoader,

        AutoAddressCommand,

        AddDaliDeviceCommand,

        External,
    }
}
