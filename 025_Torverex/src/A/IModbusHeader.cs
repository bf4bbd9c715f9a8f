namespace A
{
    /// <summary>
    /// A Modbus TCP header that marshals itself: H gives its bytes as laid out on the wire, E its
    /// size.
    /// </summary>
    internal interface IModbusHeader
    {
        byte[] H();

        int E();
    }
}
