namespace A
{
    /// <summary>
    /// A Modbus TCP header that marshals itself: GetBytes gives its bytes as laid out on the wire, GetSize its
    /// size.
    /// </summary>
    internal interface IModbusHeader
    {
        byte[] GetBytes();

        int GetSize();
    }
}
