namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus
{
    /// <summary>
    /// Holds the EBus interfaces of the configured devices.
    /// </summary>
    public interface IEBusInterfaceRepository : IFunctionalInterfaceRepository<IEBusInterface>
    {
    }
}
