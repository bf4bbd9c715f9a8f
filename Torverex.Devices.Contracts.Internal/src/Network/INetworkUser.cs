/*
 * Callback contract that reports changes to available interfaces as two lists, the added ones and
 * the removed ones.
 */
using System.Collections.Generic;

namespace Torverex.Devices.Contracts.Internal.Network
{
    public interface INetworkUser
    {
        void AvailableNetworkInterfacesChanged(
            IList<INetworkInterfaceInfo> addedNetworkInterfaces,
            IList<INetworkInterfaceInfo> removedNetworkInterfaces);
    }
}
