namespace Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput
{
    /// <summary>
    /// Holds the digital input interfaces of the configured devices.
    /// </summary>
    public interface IDigitalInputInterfaceRepository : IFunctionalInterfaceRepository<IDigitalInputInterface>
    {
    }
}
