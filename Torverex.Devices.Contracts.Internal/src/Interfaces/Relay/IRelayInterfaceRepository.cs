namespace Torverex.Devices.Contracts.Internal.Interfaces.Relay
{
    /// <summary>
    /// Holds the relay interfaces of the configured devices.
    /// </summary>
    public interface IRelayInterfaceRepository : IFunctionalInterfaceRepository<IRelayInterface>
    {
    }
}
