/*
 * Describes an ENet v2 message that is serialized into a byte buffer and read back from one.
 * Prepare's defaults are status port 31772, session 0 and part 0 of 1, which is a single
 * unsegmented message.
 */
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    public interface IENet2Message
    {
        bool GetNextLayer(out ushort layer);

        bool CopyToBuffer(IValueBuffer<byte> buffer);

        IENet2Message LoadDynamicSizeContent(byte[] messageBuffer, int validDataSize);

        IENet2Message Prepare(ushort listeningPort = (ushort)Ports.Enet2StatusPort, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1);
    }
}
