namespace Torverex.Base.Internal
{
    /// <summary>
    /// Literals shared by the stored objects: the separator of namespace names and the type names
    /// under which the registered stored property factory builds its properties.
    /// </summary>
    public static class LiteralConstants
    {
        public const string NamespaceSeparator = ":";

        public const string String = "StringProperty";

        public const string LongInt = "LongProperty";

        public const string Boolean = "BoolProperty";
    }
}
