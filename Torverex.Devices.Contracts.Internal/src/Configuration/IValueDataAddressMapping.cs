namespace Torverex.Devices.Contracts.Internal.Configuration
{
    /// <summary>
    /// Maps the values of a device function to data addresses; the derived mappings carry the
    /// data.
    /// </summary>
    public interface IValueDataAddressMapping
    {
    }
}
