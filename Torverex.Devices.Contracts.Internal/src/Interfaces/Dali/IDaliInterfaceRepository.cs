namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Holds the DALI interfaces of the configured devices.
    /// </summary>
    public interface IDaliInterfaceRepository : IFunctionalInterfaceRepository<IDaliInterface>
    {
    }
}
