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
        InstanceGroup
    }
}
