namespace Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo
{
    /// <summary>
    /// Holds the analog I/O interfaces of the configured devices.
    /// </summary>
    public interface IAnalogIoInterfaceRepository : IFunctionalInterfaceRepository<IAnalogIoInterface>
    {
    }
}
