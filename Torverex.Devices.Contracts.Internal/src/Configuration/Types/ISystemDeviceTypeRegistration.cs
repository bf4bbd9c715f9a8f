/*
 * Declares one entry point through which system model types are registered.
 */
namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    public interface ISystemDeviceTypeRegistration
    {
        void RegisterSystemModelTypes();
    }
}
