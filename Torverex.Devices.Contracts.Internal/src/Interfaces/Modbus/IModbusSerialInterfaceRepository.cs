namespace Torverex.Devices.Contracts.Internal.Interfaces.Modbus
{
    /// <summary>
    /// Holds the Modbus serial interfaces of the configured devices.
    /// </summary>
    public interface IModbusSerialInterfaceRepository : IFunctionalInterfaceRepository<IModbusSerialInterface>
    {
    }
}
