/*
 * Defines a content class whose one property is a collection of references restricted to
 * PropertyKeyframing.Class. The descriptor is created by a field initializer. The static
 * constructor then tags it for timeline display and builds Class around it.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    public static class PropertyAnimator
    {
        public static readonly ContentClass Class;
        /// <summary>
        /// Field initializers run before the static constructor body, so PropertyAnimationsType and
        /// PropertyAnimations already exist when Class is built.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType PropertyAnimationsType = new ObjectRefCollectionPropertyType(A.k.oy(56049), PropertyKeyframing.Class);
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyAnimations = new ObjectRefCollectionPropertyDescriptor(A.k.oy(56088), A.k.oy(56049), 
            ContentObjectPropertyAccess.InitializableWriteableReadable, PropertyAnimationsType, new CollectionPropertyValue<DesignTimeContentObject>(), null, null);

        static PropertyAnimator()
        {
            Class = new ContentClass(A.k.oy(56125), A.k.oy(56160), A.be.aen, new ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>,
                System.Collections.Generic.IList<RuntimeContentObject>>[]
            {
                PropertyAnimations.AddAttributes(new Content.Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute())
            });
        }
    }
}
