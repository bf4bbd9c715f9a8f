namespace Torverex.Content.Model
{
    /// <summary>
    /// Prefixes of the identifiers that this assembly gives its content classes and content object
    /// types.
    /// </summary>
    internal static class ContentIdentifierPrefixes
    {
        /// <summary>Prefix of the content object type identifiers of this assembly.</summary>
        public const string BLOCKS_ContentObjectType_ThisAssembly = "TORVEREX.ContentObjectType.";

        /// <summary>Prefix of the content class identifiers of this assembly.</summary>
        public const string BLOCKS_ContentClassIdentifier_ThisAssembly = "TORVEREX.ContentClass.";
    }
}
