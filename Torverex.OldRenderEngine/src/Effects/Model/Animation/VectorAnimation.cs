/*
 * Defines a class describing which vector component an animation drives and how many dimensions
 * the vector has. The descriptors are created with X and 2 as their values. The static constructor
 * builds Class from those two descriptors and then Type from Class. KeyFrameAnimationTypes uses
 * Class as the extra base for its vector animations.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    public static class VectorAnimation
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        /// <summary>
        /// The enum property type and its descriptor are created from the same name argument.
        /// </summary>
        public static readonly EnumPropertyType<VectorAnimationComponent> ComponentType = new EnumPropertyType<VectorAnimationComponent>(A.k.oy(56405));
        public static readonly EnumPropertyDescriptor<VectorAnimationComponent> PropertyComponent = new EnumPropertyDescriptor<VectorAnimationComponent>(A.k.oy(56405),
            ContentObjectPropertyAccess.InitializableWriteableReadable, ComponentType, VectorAnimationComponent.X, A.db.asw);
        public static readonly IntPropertyDescriptor PropertyDimensions = new IntPropertyDescriptor(A.k.oy(56424), ContentObjectPropertyAccess.InitializableWriteableReadable, 2, A.db.asw);

        static VectorAnimation()
        {
            Class = new ContentClass(A.k.oy(56445), A.k.oy(56478), A.be.aep, new ContentObjectPropertyDescriptor[]
            {
                PropertyComponent,
                PropertyDimensions
            });

            Type = new ContentObjectType(A.k.oy(56445), A.k.oy(56478), Class);
        }
    }
}
