namespace Torverex.Devices.Contracts.Internal.Interfaces.Modbus
{
    /// <summary>
    /// Holds the Modbus TCP interfaces of the configured devices.
    /// </summary>
    public interface IModbusTcpInterfaceRepository : IFunctionalInterfaceRepository<IModbusTcpInterface>
    {
    }
}
