/*
 * Builds content-model class descriptions for key-frame animations. Three fixed subclasses of a
 * common animation root are declared. CreateClass derives a further class from one of them, adding
 * a single collection property whose entries pair a long key with a value of the chosen type.
 * CreateType wraps that class in a content object type with the same name and identifier. The
 * optional second base class lets a derived animation also belong to another class.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;

using A1 = Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    public static class KeyFrameAnimationDescription
    {
        /// <summary>
        /// Name of the key-frame collection property. Both branches of CreateClass use it, so code
        /// that finds key frames by property name depends on this value.
        /// </summary>
        public static readonly string PropertyNameKeyFrames = A.k.oy(54641);

        /// <summary>
        /// Root of the key-frame animation hierarchy, and the kind every base class passed to
        /// CreateClass must have.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(A.k.oy(54660), A.k.oy(54699), A.be.afe, A.cz.asp);
        public static readonly ContentClass StepAnimation = new ContentClass(A.k.oy(54734), A.k.oy(54763), A.be.aff, Class);
        public static readonly ContentClass LinearAnimation = new ContentClass(A.k.oy(54790), A.k.oy(54823), A.be.afg, Class);
        public static readonly ContentClass SplineAnimation = new ContentClass(A.k.oy(54854), A.k.oy(54887), A.be.afh, Class);

        /// <summary>
        /// The base class check runs first and throws an ArgumentException before anything is
        /// built. For example, StepAnimation satisfies it, while a class outside the Class
        /// hierarchy does not.
        /// </summary>
        public static ContentClass CreateClass<TValueType>(
            string name, string identifier, string description,
            ContentClass animationBaseClass, CollectionPropertyType<KeyValuePair<long, TValueType>> keyFrameValueType,
            ContentClass additionalBaseClass = null)
        {
            if (!animationBaseClass.IsKindOf(Class))
                throw new ArgumentException(A.k.oy(54506), A.k.oy(54583));

            // The branches build the same single property descriptor and differ only in whether
            // the additional base class goes to the ContentClass constructor. A change to the
            // key-frame property must therefore be made in both branches.
            if (additionalBaseClass == null)
            {
                return new ContentClass(
                    name, identifier, description, animationBaseClass,
                    new ContentObjectPropertyDescriptor<
                            CollectionPropertyValue<KeyValuePair<long, TValueType>>,
                            CollectionPropertyValue<KeyValuePair<long, TValueType>>>[]
                    {
                        new CollectionPropertyDescriptor<KeyValuePair<long, TValueType>>(PropertyNameKeyFrames, A.k.oy(54620), keyFrameValueType,
                            ContentObjectPropertyAccess.InitializableWriteableReadable, null, A.db.asr)
                            .AddAttributes(new A1.ContentObjectPropertyInspectableAttribute(), new A1.ContentObjectPropertyTimelineRepresentedAttribute())
                });
            }

            return new ContentClass(
                name, identifier, description, animationBaseClass, additionalBaseClass,
                new ContentObjectPropertyDescriptor<
                        CollectionPropertyValue<KeyValuePair<long, TValueType>>,
                        CollectionPropertyValue<KeyValuePair<long, TValueType>>>[]
                {
                    new CollectionPropertyDescriptor<KeyValuePair<long, TValueType>>(PropertyNameKeyFrames, A.k.oy(54620), keyFrameValueType,
                        ContentObjectPropertyAccess.InitializableWriteableReadable, null, A.db.asr)
                        .AddAttributes(new A1.ContentObjectPropertyInspectableAttribute(), new A1.ContentObjectPropertyTimelineRepresentedAttribute())
            });
        }

        public static ContentObjectType CreateType<TValueType>(
            string name, string identifier, string description,
            ContentClass animationBaseClass, CollectionPropertyType<KeyValuePair<long, TValueType>> keyFrameValueType,
            ContentClass additionalBaseClass = null)
        {
            // The class and the type receive the same name and identifier; the description goes
            // only to the class.
            ContentClass type = CreateClass(name, identifier, description, animationBaseClass, keyFrameValueType, additionalBaseClass);
            return new ContentObjectType(name, identifier, type);
        }
    }
}
