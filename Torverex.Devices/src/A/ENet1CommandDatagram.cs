namespace A
{
    using System;
    using Torverex.Contracts.Internal.Utils;

    /// <summary>
    /// Command datagram to a first-generation ENet device: the connect request (seed and session
    /// key) and the encrypted DMX frame (universe, frame key, frame id, start byte and the 512
    /// encrypted slots) share this layout. <see cref="WriteTo"/> writes the 28-byte header, followed by
    /// the data when there is any, into a send buffer.
    /// </summary>
    internal sealed class ENet1CommandDatagram
    {
        /// <summary>
        /// Size of the header in front of the data.
        /// </summary>
        internal const int HeaderSize = 28;

        /// <summary>
        /// Magic.
        /// </summary>
        internal uint Magic;

        /// <summary>
        /// Request code of a connect request.
        /// </summary>
        internal uint RequestCode;

        /// <summary>
        /// Seed of a connect request.
        /// </summary>
        internal uint Seed;

        /// <summary>
        /// Session key of a connect request.
        /// </summary>
        internal uint SessionKey;

        /// <summary>
        /// Universe of a DMX frame.
        /// </summary>
        internal uint Universe;

        /// <summary>
        /// Frame key of a DMX frame, sent in the clear.
        /// </summary>
        internal uint FrameKey;

        /// <summary>
        /// Command code of a DMX frame.
        /// </summary>
        internal byte CommandCode;

        /// <summary>
        /// Frame id of a DMX frame.
        /// </summary>
        internal byte FrameId;

        /// <summary>
        /// DMX start byte.
        /// </summary>
        internal byte StartByte;

        /// <summary>
        /// Writes the header and data (may be null) into buffer and sets its length; false when
        /// the buffer is too small.
        /// </summary>
        internal bool WriteTo(IValueBuffer<byte> buffer, byte[] data)
        {
            int length = HeaderSize + (data?.Length ?? 0);
            if (buffer?.Data == null || buffer.Data.Length < length)
            {
                return false;
            }

            byte[] target = buffer.Data;
            BitConverter.GetBytes(Magic).CopyTo(target, 0);
            BitConverter.GetBytes(RequestCode).CopyTo(target, 4);
            BitConverter.GetBytes(Seed).CopyTo(target, 8);
            BitConverter.GetBytes(SessionKey).CopyTo(target, 12);
            BitConverter.GetBytes(Universe).CopyTo(target, 16);
            BitConverter.GetBytes(FrameKey).CopyTo(target, 20);
            target[24] = CommandCode;
            target[25] = FrameId;
            target[26] = StartByte;
            target[27] = 0;
            data?.CopyTo(target, HeaderSize);
            buffer.Length = length;
            return true;
        }
    }
}
