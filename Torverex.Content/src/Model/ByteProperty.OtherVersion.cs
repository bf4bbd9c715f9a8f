namespace Torverex.Content.Model
{
    /// <summary>
    /// Provides a descriptor for byte properties.
    /// </summary>
    public static class ByteProperty
    {
        /// <summary>
        /// Callers reach the shared byte kind through its base type only.
        /// </summary>
        public static readonly ValueTypePropertyType<byte> Type = BytePropertyType.Instance;
    }
}
