namespace Torverex.Content.Model
{
    /// <summary>
    /// Values of object reference properties.
    /// </summary>
    public static class ObjectRef
    {
        /// <summary>An object reference that refers to no object.</summary>
        public static readonly DesignTimeContentObject Unset = null;
    }
}
