/*
 * Finds a root device by manufacturer and device id, without sub-device index.
 */
using System.ComponentModel;

namespace Torverex.Contracts.Rdm
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRdmRootDeviceProvider
    {
        IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId);
    }
}
