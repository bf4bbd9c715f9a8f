/*
 * Defines a static content class for post-render effects and a property type holding a collection
 * of references to objects of that class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine
{
    internal static class PostRenderEffectContent
    {
        public static readonly ContentClass Class = new ContentClass(OYE.H(9743), OYE.H(9780), ContentModelClassDescriptions.PostRenderEffect);
    }

    internal static class PostRenderEffectCollection
    {
        public static readonly ObjectRefCollectionPropertyType PropertyType
            = new ObjectRefCollectionPropertyType(
                OYE.H(9813),
                PostRenderEffectContent.Class);
    }
}
