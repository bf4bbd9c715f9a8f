/*
 * A repository of DMX interfaces that adds an Initialize step to the common repository contract.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public interface IDmxInterfaceRepository : IFunctionalInterfaceRepository<IDmxInterface>
    {
        void Initialize();
    }
}
