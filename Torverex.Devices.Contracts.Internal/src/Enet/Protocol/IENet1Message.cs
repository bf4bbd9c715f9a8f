/*
 * Describes an ENet v1 message that carries a file name, takes a write-only Extra value and
 * serializes itself to a byte array.
 */
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    public interface IENet1Message
    {
        string FileName { get; set; }

        string Extra { set; }

        byte[] ToByteArray();
    }
}
