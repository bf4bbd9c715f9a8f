/*
 * Carries a group's Guid and a byte arc value, as public mutable fields, for
 * VirtualGroupTargetLightLevelChanged.
 */
using System;

namespace Torverex.Dali
{
    public class DaliVirtualGroupTargetLightLevelEventArgs : EventArgs
    {
        public Guid GroupId;

        public byte ArcValue;

        public DaliVirtualGroupTargetLightLevelEventArgs(Guid groupId, byte arcValue)
        {
            GroupId = groupId;
            ArcValue = arcValue;
        }
    }
}
