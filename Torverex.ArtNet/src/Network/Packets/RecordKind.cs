namespace Network.Packets
{
    /// <summary>
    /// The kind byte of a <see cref="PacketHeader"/>. No caller names a kind, so no values are
    /// defined; the header carries the raw byte.
    /// </summary>
    internal enum RecordKind : byte
    {
    }
}
