/*
 * Describes a DMX device with NumPorts ports. Outgoing frames are queued with ScheduleUpdate for a
 * given output time and frame id. FinalizeUpdates is then called with the same time and id.
 * Received DMX arrives through DmxDataReceived, and bus-interface attributes and port types are
 * pushed in through the two Update methods.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public interface IDmxInterface : IFunctionalInterface
    {
        int NumPorts { get; }

        event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived;

        bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping);
        
        void FinalizeUpdates(long outputTime, uint frameId);

        void UpdateFromBusInterface(IAttributeAccessorBase attribute);

        void UpdatePortTypeFromBusInterface(IBusInterface port);
    }
}
