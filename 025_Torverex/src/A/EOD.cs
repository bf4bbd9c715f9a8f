namespace A
{
    using System;
    using Torverex.Contracts.Internal.Utils;

    /// <summary>
    /// Command datagram to a first-generation ENet device: the connect request (seed and session
    /// key) and the encrypted DMX frame (universe, frame key, frame id, start byte and the 512
    /// encrypted slots) share this layout. <see cref="K"/> writes the 28-byte header, followed by
    /// the data when there is any, into a send buffer.
    /// </summary>
    internal sealed class EOD
    {
        /// <summary>
        /// Size of the header in front of the data.
        /// </summary>
        internal const int HeaderSize = 28;

        /// <summary>
        /// Magic.
        /// </summary>
        internal uint D;

        /// <summary>
        /// Request code of a connect request.
        /// </summary>
        internal uint S;

        /// <summary>
        /// Seed of a connect request.
        /// </summary>
        internal uint F;

        /// <summary>
        /// Session key of a connect request.
        /// </summary>
        internal uint J;

        /// <summary>
        /// Universe of a DMX frame.
        /// </summary>
        internal uint M;

        /// <summary>
        /// Frame key of a DMX frame, sent in the clear.
        /// </summary>
        internal uint O;

        /// <summary>
        /// Command code of a DMX frame.
        /// </summary>
        internal byte bbs;

        /// <summary>
        /// Frame id of a DMX frame.
        /// </summary>
        internal byte bbt;

        /// <summary>
        /// DMX start byte.
        /// </summary>
        internal byte bbv;

        /// <summary>
        /// Writes the header and data (may be null) into buffer and sets its length; false when
        /// the buffer is too small.
        /// </summary>
        internal bool K(IValueBuffer<byte> buffer, byte[] data)
        {
            int length = HeaderSize + (data?.Length ?? 0);
            if (buffer?.Data == null || buffer.Data.Length < length)
            {
                return false;
            }

            byte[] target = buffer.Data;
            BitConverter.GetBytes(D).CopyTo(target, 0);
            BitConverter.GetBytes(S).CopyTo(target, 4);
            BitConverter.GetBytes(F).CopyTo(target, 8);
            BitConverter.GetBytes(J).CopyTo(target, 12);
            BitConverter.GetBytes(M).CopyTo(target, 16);
            BitConverter.GetBytes(O).CopyTo(target, 20);
            target[24] = bbs;
            target[25] = bbt;
            target[26] = bbv;
            target[27] = 0;
            data?.CopyTo(target, HeaderSize);
            buffer.Length = length;
            return true;
        }
    }
}
