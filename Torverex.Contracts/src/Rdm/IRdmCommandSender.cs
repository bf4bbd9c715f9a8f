/*
 * Sends a command as a broadcast to every device or to one manufacturer's devices, or to one
 * device. That device is given by manufacturer and device ids, optionally a sub-device, or by a
 * built IRdmDeviceId.
 */
using System.ComponentModel;

namespace Torverex.Contracts.Rdm
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRdmCommandSender
    {
        void SendBroadcast(IRdmCommand command);
        void SendBroadcast(IRdmCommand command, ushort manufacturerId);
        
        void Send(IRdmCommand command, ushort manufacturerId, uint deviceId);
        void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId);

        void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId);
    }
}
