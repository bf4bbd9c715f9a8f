namespace Torverex.Devices.Contracts.Internal.Interfaces.Serial
{
    /// <summary>
    /// Holds the serial interfaces of the configured devices.
    /// </summary>
    public interface ISerialInterfaceRepository : IFunctionalInterfaceRepository<ISerialInterface>
    {
    }
}
