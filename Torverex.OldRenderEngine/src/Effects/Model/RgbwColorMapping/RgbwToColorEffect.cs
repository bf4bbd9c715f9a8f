namespace Torverex.OldRenderEngine.Effects.Model.RgbwColorMapping
{
    using Torverex.Content.Model;
    using Torverex.Content.Model.Attributes;
    using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
    using Torverex.OldRenderEngine.Effects.Model.RgbwEffects;

    /// <summary>
    /// Holds information about rgbw to color effect mappings.
    /// </summary>
    public static class RgbwToColorEffect
    {
        #region Type Properties
        /// <summary>
        /// Name of the effect property of the effect.
        /// </summary>
        public static readonly string PropertyNameEffect;

        /// <summary>
        /// The <see cref="ContentClass"/> of the <see cref="ContentObjectType"/> described within this static class.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// Gets the <see cref="ContentClass"/> corresponding to the 1D <see cref="RenderEffect1D"/>.
        /// </summary>
        public static readonly ContentClass Class1D;

        /// <summary>
        /// Gets the <see cref="ContentClass"/> corresponding to the 2D <see cref="RenderEffect2D"/>.
        /// </summary>
        public static readonly ContentClass Class2D;

        /// <summary>
        /// Gets the <see cref="ContentClass"/> corresponding to the 3D <see cref="RenderEffect3D"/>.
        /// </summary>
        public static readonly ContentClass Class3D;

        /// <summary>
        /// Gets the <see cref="ContentObjectType"/> corresponding to the 1D <see cref="RenderEffect1D"/>.
        /// </summary>
        public static readonly ContentObjectType Type1D;

        /// <summary>
        /// Gets the <see cref="ContentObjectType"/> corresponding to the 2D <see cref="RenderEffect2D"/>.
        /// </summary>
        public static readonly ContentObjectType Type2D;

        /// <summary>
        /// Gets the <see cref="ContentObjectType"/> corresponding to the 3D <see cref="RenderEffect3D"/>.
        /// </summary>
        public static readonly ContentObjectType Type3D;
        #endregion

        #region Initialization
        /// <summary>
        /// Static constructor that statically initializes all defined <see cref="ContentClass"/>es and <see cref="ContentObjectType"/>s.
        /// </summary>
        static RgbwToColorEffect()
        {
            // The property names used in the class descriptions.
            PropertyNameEffect                 = A.k.oy(63285);

            // Descriptions of the classes themselves.
            Class   = new ContentClass(A.k.oy(63306), A.k.oy(63329), A.bg.ahe, null, null);
            // Must run after Class and PropertyNameEffect are assigned, since the helper reads
            // both statics; reordering would pass null as the base class and as the property name.
            Class1D = CreateContentClass(A.k.oy(63360), A.k.oy(63389), A.bg.ahf, ColorEffectContentClasses.RenderEffect1D, RgbwEffectPropertyTypes.RenderEffect1D);
            // Same pattern as the 1D class, paired with the 2D colour effect class and 2D RGBW
            // property type.
            Class2D = CreateContentClass(A.k.oy(63424), A.k.oy(63453), A.bg.ahg, ColorEffectContentClasses.RenderEffect2D, RgbwEffectPropertyTypes.RenderEffect2D);
            Class3D = CreateContentClass(A.k.oy(63488), A.k.oy(63517), A.bg.ahh, ColorEffectContentClasses.RenderEffect3D, RgbwEffectPropertyTypes.RenderEffect3D);

            // Descriptions of the objects properties themselves.
            Type1D = CreateContentClass(A.k.oy(63360), A.k.oy(63389), Class1D);
            // Types must be created after their classes, because the overload checks the class and
            // throws if it is null or not derived from Class.
            Type2D = CreateContentClass(A.k.oy(63424), A.k.oy(63453), Class2D);
            Type3D = CreateContentClass(A.k.oy(63488), A.k.oy(63517), Class3D);
        }
        #endregion

        #region CreateContentClass Overloads
        /// <summary>
        /// Builds a dimensional class that derives from Class and from the matching colour effect
        /// class.
        /// </summary>
        private static ContentClass CreateContentClass(string name, string description, string cardId, ContentClass effectClass, ObjectRefPropertyType effectPropertyType)
        {
            // Every dimensional class gets exactly one object-reference property under
            // PropertyNameEffect, typed by the given RGBW property type, inspectable and shown on
            // the timeline.
            return new ContentClass(name, description, cardId, Class, effectClass, new[] { new ObjectRefPropertyDescriptor(PropertyNameEffect, A.k.oy(63157), (ContentObjectPropertyAccess)15, effectPropertyType, A.bh.amn, null).AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()) }, null);
        }

        /// <summary>
        /// Wraps a class in an object type, reusing the name and description strings of that class.
        /// </summary>
        private static ContentObjectType CreateContentClass(string name, string description, ContentClass contentClass)
        {
            // Each type must be built from a class derived from Class; anything else is rejected
            // here rather than producing a type outside this mapping family.
            if (!contentClass.IsKindOf(Class))
            {
                // Thrown from the static constructor, this surfaces as a
                // TypeInitializationException on first use of RgbwToColorEffect.
                throw new System.ArgumentException(A.k.oy(63180), A.k.oy(13745));
            }

            return new A.ej(name, description, contentClass);
        }
        #endregion
    }
}
