using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The legacy file stream messages (layer 1 <see cref="MessageLayer1ENet.Stream"/>) with which
    /// <see cref="ENet2FileTransferLegacy"/> uploads a file: open, data blocks, end of data.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Legacy Stream

        internal static ENetStreamOpen CreateENetStreamOpen(uint sequenceNumber, ENetStreamCommand command, uint fileSize, string fileName)
        {
            return new ENetStreamOpen
            {
                SequenceNumber = sequenceNumber,
                Command = command,
                FileSize = fileSize,
                FileName = fileName
            };
        }

        /// <summary>
        /// The block buffer is stored as given; <paramref name="length"/> bytes of it count.
        /// </summary>
        internal static ENetStreamData CreateENetStreamData(uint sequenceNumber, ushort length, byte[] data)
        {
            return new ENetStreamData
            {
                SequenceNumber = sequenceNumber,
                Length = length,
                Data = data
            };
        }

        internal static ENetStreamEndOfData CreateENetStreamEndOfData(uint sequenceNumber, uint fileSize, uint checksum)
        {
            return new ENetStreamEndOfData
            {
                SequenceNumber = sequenceNumber,
                FileSize = fileSize,
                Checksum = checksum
            };
        }

        #endregion
    }
}
