/*
 * Describes an object that links one target property to an animation. It holds a reference to a
 * target object, the target property's identifier as a string, a reference to an animation
 * specification, and a bool flag. The static constructor assembles these four descriptors into
 * Class, adding inspector attributes to the last two and a timeline attribute to the flag. It then
 * wraps Class in Type under the same name and identifier.
 */
using Torverex.Content.Model;

using A1 = Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    public static class PropertyKeyframing
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        
        /// <summary>
        /// The target reference is typed by BaseContentClass.Instance rather than by a narrower
        /// class.
        /// </summary>
        public static readonly ObjectRefPropertyType TargetType = new ObjectRefPropertyType(A.k.oy(56193), BaseContentClass.Instance);
        public static readonly ObjectRefPropertyDescriptor PropertyTarget = new ObjectRefPropertyDescriptor(A.k.oy(56244), ContentObjectPropertyAccess.InitializableWriteableReadable, TargetType, A.db.ass);
        public static readonly StringPropertyDescriptor PropertyTargetPropertyId = new StringPropertyDescriptor(A.k.oy(56257), ContentObjectPropertyAccess.InitializableWriteableReadable, A.db.ast);
        public static readonly ObjectRefPropertyDescriptor PropertyAnimationSpec = new ObjectRefPropertyDescriptor(A.k.oy(56280), ContentObjectPropertyAccess.InitializableWriteableReadable, A.da.asq, A.db.asu);
        /// <summary>
        /// This is the only descriptor here with Writeable access; the other three use
        /// InitializableWriteableReadable.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled = new BoolPropertyDescriptor(A.k.oy(485), A.k.oy(504), ContentObjectPropertyAccess.Writeable, true, A.db.asv);

        static PropertyKeyframing()
        {
            Class = new ContentClass(A.k.oy(56329), A.k.oy(56368), A.be.aeo, new ContentObjectPropertyDescriptor[]
            {
                PropertyTarget,
                PropertyTargetPropertyId,
                PropertyAnimationSpec.AddAttributes(new A1.ContentObjectPropertyInspectableAttribute()),
                PropertyIsEnabled.AddAttributes(new A1.ContentObjectPropertyInspectableAttribute(), new A1.ContentObjectPropertyTimelineRepresentedAttribute()),
            });

            // Type has to be created after Class, since it wraps it.
            Type = new ContentObjectType(A.k.oy(56329), A.k.oy(56368), Class);
        }
    }
}
