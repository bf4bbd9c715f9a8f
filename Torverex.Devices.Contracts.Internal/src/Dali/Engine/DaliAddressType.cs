namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// The kinds of address a command can target.
    /// </summary>
    public enum DaliAddressType
    {
        Unaddressed,
        Single,
        Group,
        Broadcast,
        InstanceType,
        InstanceGroup,

        /// <summary>
        /// No address type chosen (the DALI line engine's automatic addressing then addresses only
        /// the devices without a short address).
        /// </summary>
        Undefined
    }
}
