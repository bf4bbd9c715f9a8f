/*
 * A single shared reference-property type named "FadeConfig", built from FadeConfiguration.Class.
 */
namespace Torverex.Content.Model
{
    internal static class FadeConfigurationProperty
    {
        public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("FadeConfig", FadeConfiguration.Class);
    }
}
