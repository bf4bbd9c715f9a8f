namespace Torverex.Devices.Rdm
{
    /// <summary>
    /// Extension form of <see cref="Logic.RdmEndian.SwapUInt16"/>.
    /// </summary>
    internal static class RdmEndianExtensions
    {
        public static ushort SwapUInt16(this ushort value) => Logic.RdmEndian.SwapUInt16(value);
    }
}
