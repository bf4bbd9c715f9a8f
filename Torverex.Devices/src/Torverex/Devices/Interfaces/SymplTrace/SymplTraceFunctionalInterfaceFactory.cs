/*
 * Creates the SymplTrace controller interface for a device pair, but only when the live device is
 * a SymplTrace controller and the system device's type is one of the SymplTrace master device
 * types. In every other case the factory returns null, and the shared date/time provider is passed
 * to each controller it creates.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using Torverex.Base.Utils;
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Contracts.Internal.Interfaces;
    using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;
    using System.Linq;

    public sealed class SymplTraceFunctionalInterfaceFactory : IFunctionalInterfaceFactory<ISymplTraceController>
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        public SymplTraceFunctionalInterfaceFactory(IDateTimeProvider dateTimeProvider)
        {
            this._dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Both checks must pass. A matching live device whose system device has a non-master type
        /// still yields null.
        /// </summary>
        public ISymplTraceController CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            if (liveDevice.DeviceType != LiveDeviceType.SymplTraceController)
            {
                return null;
            }

            if (!SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(systemDevice.Type))
            {
                return null;
            }

            // The cast cannot fail for a device of this type that is a LiveSymplTraceController;
            // any other class with this DeviceType would throw InvalidCastException here.
            return new SymplTraceController(systemDevice, (LiveSymplTraceController)liveDevice, this._dateTimeProvider);
        }
    }
}
