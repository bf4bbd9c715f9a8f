/*
 * Declares the base for functional interfaces, which tie a system device to a live interface, and
 * a factory that builds one from both.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.Devices.Interfaces
{
    public interface IFunctionalInterface
    {
        ISystemDevice Device { get; }

        LiveDevice LiveInterface { get; }
    }

    /// <summary>
    /// The out modifier makes the factory covariant, so a factory of a derived interface type fits
    /// where one of IFunctionalInterface is expected.
    /// </summary>
    public interface IFunctionalInterfaceFactory<out TInterfaceType> where TInterfaceType : IFunctionalInterface
    {
        TInterfaceType CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice);
    }
}
