/*
 * Immutable event data carrying a group Guid, a device Guid and a byte level, all set once by the
 * constructor.
 */
using System;

namespace Torverex.Devices.Interfaces.Dali
{
    public class DaliDeviceLevelEventArgs : EventArgs
    {
        public DaliDeviceLevelEventArgs(Guid groupId, Guid deviceId, byte level)
        {
            GroupId = groupId;
            DeviceId = deviceId;
            Level = level;
        }

        public readonly Guid GroupId;
        public readonly Guid DeviceId;
        public readonly byte Level;
    }
}
